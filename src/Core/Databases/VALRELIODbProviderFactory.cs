/*
 * Looks up data sources declared in the current configuration and creates database files that do
 * not exist yet. GetDbProvider depends on VALRELIOConfigurationManager having been set, while
 * CreateMissingDatabases takes the configuration directly. Each new database is built by running
 * the .sql scripts embedded in this assembly, sorted by name.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.GSql.Client.ADO;

namespace VALRELIO.Runtime.Core.Databases
{
    /// <summary>
    /// 按名称取得配置文件中声明的数据源，并创建缺少的数据库。
    /// </summary>
    public static class VALRELIODbProviderFactory
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(VALRELIODbProviderFactory));

        public static IGTPDbProvider GetDbProvider(string dataSourceName)
        {
            // Names match exactly and with case; the first declared data source with that name
            // wins.
            DataSourceConfig config = VALRELIOConfigurationManager.VALRELIOConfiguration.DataSources.FirstOrDefault(d => d.Name == dataSourceName);
            if (config == null)
            {
                throw new VALRELIOConfigurationException("000027$DATASOURCE_NOT_FOUND", dataSourceName);
            }
            // Each call returns a new read-only view over the shared config entry.
            return new DbProvider(config);
        }

        /// <summary>
        /// 为数据库文件不存在的数据源创建数据库，运行随程序发布的全部建表脚本（*.sql）。
        /// </summary>
        public static void CreateMissingDatabases(VALRELIOConfiguration config)
        {
            Assembly assembly = typeof(VALRELIODbProviderFactory).Assembly;
            // Scripts run in sorted resource-name order; for example, a name ending in
            // 001_tables.sql runs before one ending in 002_data.sql.
            var scripts = assembly.GetManifestResourceNames().Where(n => n.EndsWith(".sql")).OrderBy(n => n).ToList();
            // Only data sources whose file is missing are touched, so scripts are never rerun on
            // an existing database.
            foreach (DataSourceConfig dataSource in config.DataSources.Where(d => !File.Exists(d.FileName)))
            {
                logger.WriteSystemLog(LogLevel.Info, "创建数据库: " + dataSource.FileName);
                // Makes sure the folder exists before the connection opens the new file.
                Directory.CreateDirectory(Path.GetDirectoryName(dataSource.FileName));
                using (var connection = new GSqlConnection("Data Source=" + dataSource.FileName + ";Journal Mode=WAL"))
                {
                    connection.Open();
                    foreach (string script in scripts)
                    {
                        using (var reader = new StreamReader(assembly.GetManifestResourceStream(script)))
                        using (var command = new GSqlCommand(reader.ReadToEnd(), connection))
                        {
                            // Each script's whole text is sent as a single command.
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        private class DbProvider : IGTPDbProvider
        {
            private readonly DataSourceConfig _config;

            public DbProvider(DataSourceConfig config)
            {
                _config = config;
            }

            public string DataSourceName { get { return _config.Name; } }

            public string DatabaseType { get { return _config.DatabaseType; } }

            public string FileName { get { return _config.FileName; } }
        }
    }
}
