/*
 * The XML-serialized shape of the subscriberConfig section: groups of event patterns, each listing
 * subscriber type names with an isAsyn flag. It is read through VALRELIOConfiguration.GetSection.
 */
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// 事件订阅配置节 subscriberConfig：事件组，组内的事件及其订阅者。
    /// </summary>
    [XmlRoot("subscriberConfig")]
    public class EventConfigSection
    {
        /// <summary>
        /// Each eventGroup element sits directly under the root, with no wrapping list element.
        /// </summary>
        [XmlElement("eventGroup")]
        public EventGroup[] EventGroups = new EventGroup[0];
    }

    public class EventGroup
    {
        /// <summary>
        /// 解除订阅时用的键。
        /// </summary>
        [XmlAttribute("key")]
        public string Key;

        [XmlElement("event")]
        public VALRELIOEvent[] Events = new VALRELIOEvent[0];
    }

    public class VALRELIOEvent
    {
        /// <summary>
        /// 事件表达式 "元数据名@事件名"，* 匹配任意字符。
        /// </summary>
        [XmlAttribute("regex")]
        public string Regex;

        [XmlElement("subscriber")]
        public Subscribe[] Subscribers = new Subscribe[0];
    }

    public class Subscribe
    {
        /// <summary>
        /// 订阅者的类型名。
        /// </summary>
        [XmlAttribute("type")]
        public string SubscriberName;

        /// <summary>
        /// When the isAsyn attribute is absent, the field keeps its default of false.
        /// </summary>
        [XmlAttribute("isAsyn")]
        public bool IsAsyn;
    }
}
