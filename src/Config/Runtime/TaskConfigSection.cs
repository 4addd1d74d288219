using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// 计划任务配置节 taskConfig。
    /// </summary>
    [XmlRoot("taskConfig")]
    public class TaskConfigSection
    {
        /// <summary>
        /// 调度器的工作线程数。
        /// </summary>
        [XmlAttribute("threadCount")]
        public int ThreadCount;
    }
}
