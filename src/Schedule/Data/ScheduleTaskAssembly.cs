/*
 * Serializable record of a scheduled-task assembly: an id, a name, the raw assembly bytes and an
 * MD5 string, all in plain read-write properties.
 */
using System;

namespace VALRELIO.Runtime.Schedule.Data
{
    /// <summary>
    /// 定时任务的程序集
    /// </summary>
    [Serializable]
    public class ScheduleTaskAssembly
    {
        private string _assemblyId;
        private string _assemblyName;
        private byte[] _rawAssembly;
        private string _md5;

        /// <summary>
        /// 定时任务包ID
        /// </summary>
        public string AssemblyId
        {
            get { return _assemblyId; }
            set { _assemblyId = value; }
        }

        /// <summary>
        /// 定时任务包名
        /// </summary>
        public string AssemblyName
        {
            get { return _assemblyName; }
            set { _assemblyName = value; }
        }

        /// <summary>
        /// 定时任务包二进制内容
        /// </summary>
        public byte[] RawAssembly
        {
            // The getter and setter pass the array itself, so changes made through either side
            // show up in this object.
            get { return _rawAssembly; }
            set { _rawAssembly = value; }
        }

        /// <summary>
        /// 定时任务包二进制的MD5值
        /// </summary>
        public string MD5
        {
            // Stored as given; nothing here computes it from RawAssembly or checks it against the
            // bytes.
            get { return _md5; }
            set { _md5 = value; }
        }
    }
}
