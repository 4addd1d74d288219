/*
 * General runtime exception with the RUNTIME message prefix. The overloads combine an optional
 * inner exception with optional parameters. Where no parameters are given they pass null, which
 * the base turns into an empty array.
 */
using System;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 运行期异常。
    /// </summary>
    [Serializable]
    public class VALRELIORuntimeException : VALRELIOException
    {
        public VALRELIORuntimeException(string errorCode) : base(null, errorCode, null) {}
        public VALRELIORuntimeException(string errorCode, params object[] parameters) : base(null, errorCode, parameters) {}
        public VALRELIORuntimeException(Exception innerException, string errorCode) : base(innerException, errorCode, null) {}
        public VALRELIORuntimeException(Exception innerException, string errorCode, params object[] parameters) : base(innerException, errorCode, parameters) {}
        protected VALRELIORuntimeException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Subclasses such as VALRELIOConfigurationException override this again with their own
        /// prefix.
        /// </summary>
        protected override string ErrorCodePrefix
        {
            get { return "RUNTIME"; }
        }
    }
}
