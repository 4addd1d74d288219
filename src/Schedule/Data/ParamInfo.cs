/*
 * Serializable description of one schedule task parameter: its name, a ParameterTypeCode and a
 * description, each held in a plain read-write property with no checks.
 */
using System;

namespace VALRELIO.Runtime.Schedule.Data
{
    /// <summary>
    /// 参数
    /// </summary>
    [Serializable]
    public class ParamInfo
    {
        private string _paramName;
        /// <summary>
        /// Holds the enum's zero value until it is set.
        /// </summary>
        private ParameterTypeCode _typeCode;
        private string _description;

        /// <summary>
        /// 参数名
        /// </summary>
        public string ParamName
        {
            get { return _paramName; }
            set { _paramName = value; }
        }

        /// <summary>
        /// 参数类型
        /// </summary>
        public ParameterTypeCode TypeCode
        {
            get { return _typeCode; }
            set { _typeCode = value; }
        }

        /// <summary>
        /// 参数说明
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
