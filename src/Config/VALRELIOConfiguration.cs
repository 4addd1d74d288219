/*
 * Loads the system configuration file in the constructor. Listeners, data sources, the metadata
 * path, cultures and the log level are read at once, and the root element is kept so named
 * sections can be deserialized later. Relative paths resolve against the file's own directory.
 * Building an instance also sets the global log level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 系统配置文件：要启动的监听器、元数据目录、日志级别，以及按名称读取的配置节。
    /// </summary>
    public class VALRELIOConfiguration
    {
        private readonly XmlElement _root;

        public VALRELIOConfiguration(string fileName)
        {
            FileName = Path.GetFullPath(fileName);
            XmlDocument document = new XmlDocument();
            document.Load(FileName);
            _root = document.DocumentElement;

            // Document order is kept; listeners are later created and started in this order.
            Listeners = _root.SelectNodes("listeners/listener").Cast<XmlElement>().Select(e => e.GetAttribute("type")).ToList();
            DataSources = _root.SelectNodes("dataSources/dataSource").Cast<XmlElement>()
                .Select(e => new DataSourceConfig(e.GetAttribute("name"), e.GetAttribute("databaseType"), ResolvePath(e.GetAttribute("file"))))
                .ToList();
            // For example, with the file at /app/conf/sys.xml and no metadata path given, this
            // resolves to /app/conf/model.
            MetadataPath = ResolvePath(Attribute("metadata", "path") ?? "model");
            CurrentCulture = Attribute("cultures", "current") ?? "en";
            // For example, supported="zh, en" yields [zh, en]. When the attribute is absent, the
            // list holds only the current culture.
            SupportedCultures = (Attribute("cultures", "supported") ?? CurrentCulture).Split(',').Select(c => c.Trim()).ToList();
            string level = Attribute("logging", "level");
            // Parsing ignores case and accepts any enum name, so "warning" and "Warn" map to the
            // same level. An unknown name throws ArgumentException.
            LogLevel = level == null ? LogLevel.Info : (LogLevel)Enum.Parse(typeof(LogLevel), level, true);
            // Applied at once, so every logger uses this level from here on.
            VALRELIOLogManager.Level = LogLevel;
        }

        /// <summary>
        /// 配置文件的完整路径。
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// 要启动的运行期监听器的类型名，按启动顺序。
        /// </summary>
        public IList<string> Listeners { get; private set; }

        /// <summary>
        /// 数据源：名称、数据库类型和数据库文件。
        /// </summary>
        public IList<DataSourceConfig> DataSources { get; private set; }

        /// <summary>
        /// 模型文件所在的目录。
        /// </summary>
        public string MetadataPath { get; private set; }

        public LogLevel LogLevel { get; private set; }

        /// <summary>
        /// 当前语言的键，如 "zh"。
        /// </summary>
        public string CurrentCulture { get; private set; }

        /// <summary>
        /// 支持的语言的键；多语言属性每种语言一列。
        /// </summary>
        public IList<string> SupportedCultures { get; private set; }

        public bool IsExistSection(string sectionName)
        {
            return _root[sectionName] != null;
        }

        /// <summary>
        /// 读取配置节：配置节的元素名是类型的 XmlRoot 名称。
        /// </summary>
        public T GetSection<T>()
        {
            // The section's element name comes from T's XmlRoot; for example, TaskConfigSection
            // reads the taskConfig element.
            XmlRootAttribute root = (XmlRootAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
            XmlElement section = _root[root.ElementName];
            if (section == null)
            {
                throw new VALRELIOConfigurationException("000026$SECTION_NOT_FOUND", root.ElementName);
            }
            // Deserializes from the in-memory node, so the file is not read again. The section
            // element's name matches XmlRoot, which XmlSerializer requires.
            using (XmlReader reader = new XmlNodeReader(section))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// 相对路径以配置文件所在目录为基准。
        /// </summary>
        public string ResolvePath(string path)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(FileName), path));
        }

        private string Attribute(string element, string name)
        {
            XmlElement e = _root[element];
            // Returns null only when the element or the attribute is absent. An attribute that is
            // present but empty gives an empty string and skips the ?? defaults.
            return e == null || !e.HasAttribute(name) ? null : e.GetAttribute(name);
        }
    }

    /// <summary>
    /// 配置文件中的一个数据源。
    /// </summary>
    public class DataSourceConfig
    {
        public DataSourceConfig(string name, string databaseType, string fileName)
        {
            Name = name;
            DatabaseType = databaseType;
            FileName = fileName;
        }

        public string Name { get; private set; }

        public string DatabaseType { get; private set; }

        public string FileName { get; private set; }
    }
}
