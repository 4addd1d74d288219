/*
 * Collects several platform exceptions raised during one batch so they can be reported together
 * under the BATCH prefix. Callers add to Exceptions and check HasException before throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 批量操作中收集的多个异常。
    /// </summary>
    [Serializable]
    public class VALRELIOBatchException : VALRELIOException
    {
        private readonly List<VALRELIOException> _exceptions = new List<VALRELIOException>();

        /// <summary>
        /// Takes no inner exception; the collected errors live in Exceptions instead.
        /// </summary>
        public VALRELIOBatchException(string errorCode, params object[] parameters)
            : base(null, errorCode, parameters)
        {
        }

        protected VALRELIOBatchException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        public IList<VALRELIOException> Exceptions
        {
            get { return _exceptions; }
        }

        public bool HasException()
        {
            return _exceptions.Count > 0;
        }

        protected override string ErrorCodePrefix
        {
            get { return "BATCH"; }
        }
    }
}
