/*
 * A configuration error with the CONFIG prefix, raised for example for a missing section or an
 * unknown data source name.
 */
using System;
using System.Runtime.Serialization;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 配置错误。
    /// </summary>
    [Serializable]
    public class VALRELIOConfigurationException : VALRELIORuntimeException
    {
        /// <summary>
        /// Takes no inner exception, only a code and parameters.
        /// </summary>
        public VALRELIOConfigurationException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }

        protected VALRELIOConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        protected override string ErrorCodePrefix
        {
            get { return "CONFIG"; }
        }
    }
}
