/*
 * Metadata errors pass an error code and format parameters to VALRELIORuntimeException and supply
 * METADATA as their ErrorCodePrefix. The protected constructor supports deserialization under
 * [Serializable].
 */
using System;
using System.Runtime.Serialization;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 元数据错误。
    /// </summary>
    [Serializable]
    public class VALRELIOMetadataException : VALRELIORuntimeException
    {
        public VALRELIOMetadataException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }

        protected VALRELIOMetadataException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        protected override string ErrorCodePrefix
        {
            get { return "METADATA"; }
        }
    }
}
