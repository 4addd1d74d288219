/*
 * A business-rule exception whose message prefix is chosen by the caller for each instance rather
 * than fixed by the class.
 */
using System;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 业务异常：业务规则拒绝了操作，是预期内的结果。
    /// </summary>
    [Serializable]
    public class VALRELIOBizException : VALRELIOException
    {
        private readonly string _prefix;

        public VALRELIOBizException(Exception innerException, string prefix, string errorCode, params object[] parameters)
            : base(innerException, errorCode, parameters)
        {
            // The prefix feeds ErrorCodePrefix, so with prefix ORDER the Message reads like
            // "ORDER-000005$NAME".
            _prefix = prefix;
        }

        protected VALRELIOBizException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        protected override string ErrorCodePrefix
        {
            get { return _prefix; }
        }
    }
}
