/*
 * The XML-serialized shape of the internalService section, which maps service-name patterns to
 * data source names in document order.
 */
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// 服务配置节 internalService：服务名匹配模式对应的数据源，先匹配者优先。
    /// </summary>
    [XmlRoot("internalService")]
    public class ServiceConfigSection
    {
        /// <summary>
        /// The items sit inside a dataSources wrapper element, each one a dataSource element.
        /// </summary>
        [XmlArray("dataSources")]
        [XmlArrayItem("dataSource")]
        public ServiceDataSource[] ServiceDataSources;
    }

    public class ServiceDataSource
    {
        /// <summary>
        /// 服务名模式：* 任意个字符，? 任意一个字符。
        /// </summary>
        [XmlAttribute("pattern")]
        public string Pattern;

        [XmlAttribute("name")]
        public string DataSourceName;
    }
}
