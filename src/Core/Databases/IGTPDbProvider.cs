namespace VALRELIO.Runtime.Core.Databases
{
    /// <summary>
    /// 数据源的数据库提供者。
    /// </summary>
    public interface IGTPDbProvider
    {
        string DataSourceName { get; }

        /// <summary>
        /// 数据库类型，如 "Microsoft SQL Server"、"Oracle"。
        /// </summary>
        string DatabaseType { get; }

        /// <summary>
        /// 数据库文件的完整路径。
        /// </summary>
        string FileName { get; }
    }
}
