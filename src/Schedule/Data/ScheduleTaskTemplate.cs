/*
 * Holds a scheduled-task template: the type and assembly that implement the task, an alias, its
 * parameter descriptions, and system and enabled flags. It serializes itself by hand.
 * GetObjectData writes each field under a fixed key, and the private constructor reads the same
 * keys back, so the two key lists must stay in step whenever a field is added or renamed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Schedule.Data
{
    /// <summary>
    /// 定时任务模板
    /// </summary>
    [Serializable]
    public class ScheduleTaskTemplate : ISerializable
    {
        private string _taskTemplateName;
        private string _fullTypeName;
        private string _assemblyName;
        private string _assemblyId;
        private string _typeAlias;
        private bool _isSystem;
        private List<ParamInfo> _paramInfoList;
        private bool _isEnabled;

        /// <summary>
        /// The only public constructor; every other field starts at its default (null strings,
        /// false flags, no list) until it is set.
        /// </summary>
        public ScheduleTaskTemplate(string taskTemplateName)
        {
            _taskTemplateName = taskTemplateName;
        }

        /// <summary>
        /// 任务模板名称
        /// </summary>
        public string TaskTemplateName
        {
            get { return _taskTemplateName; }
            set { _taskTemplateName = value; }
        }

        /// <summary>
        /// 全限定类名
        /// </summary>
        public string FullTypeName
        {
            get { return _fullTypeName; }
            set { _fullTypeName = value; }
        }

        /// <summary>
        /// 程序集名称
        /// </summary>
        public string AssemblyName
        {
            get { return _assemblyName; }
            set { _assemblyName = value; }
        }

        /// <summary>
        /// 程序集Id
        /// </summary>
        public string AssemblyId
        {
            get { return _assemblyId; }
            set { _assemblyId = value; }
        }

        /// <summary>
        /// 类型别名
        /// </summary>
        public string TypeAlias
        {
            get { return _typeAlias; }
            set { _typeAlias = value; }
        }

        /// <summary>
        /// 是否系统任务
        /// </summary>
        public bool IsSystem
        {
            get { return _isSystem; }
            set { _isSystem = value; }
        }

        /// <summary>
        /// 参数列表
        /// </summary>
        public List<ParamInfo> ParamInfoList
        {
            // Created lazily on first read, so callers always get a list; a null assigned through
            // the setter is replaced by a new empty list on the next read.
            get
            {
                if (_paramInfoList == null)
                {
                    _paramInfoList = new List<ParamInfo>();
                }
                return _paramInfoList;
            }
            set { _paramInfoList = value; }
        }

        /// <summary>
        /// 是否有效
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        /// <summary>
        /// The runtime formatter calls this during deserialization. A missing key throws
        /// SerializationException, so data written without one of these eight entries cannot be
        /// read.
        /// </summary>
        private ScheduleTaskTemplate(SerializationInfo info, StreamingContext context)
        {
            _taskTemplateName = info.GetString("TaskTemplateName");
            _fullTypeName = info.GetString("FullTypeName");
            _assemblyName = info.GetString("AssemblyName");
            _assemblyId = info.GetString("AssemblyId");
            _typeAlias = info.GetString("TypeAlias");
            _isSystem = info.GetBoolean("IsSystem");
            _isEnabled = info.GetBoolean("IsEnabled");
            _paramInfoList = (List<ParamInfo>) info.GetValue("ParamInfoList", typeof (List<ParamInfo>));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TaskTemplateName", _taskTemplateName);
            info.AddValue("FullTypeName", _fullTypeName);
            info.AddValue("AssemblyName", _assemblyName);
            info.AddValue("AssemblyId", _assemblyId);
            info.AddValue("TypeAlias", _typeAlias);
            info.AddValue("IsSystem", _isSystem);
            info.AddValue("IsEnabled", _isEnabled);
            // Writes the backing field, not the property, so a list that was never read is stored
            // as null; after deserialization the getter turns that null into an empty list.
            info.AddValue("ParamInfoList", _paramInfoList);
        }
    }
}
