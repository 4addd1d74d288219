/*
 * Signals a database foreign-key violation and carries a message plus the underlying exception as
 * its inner exception.
 */
using System;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 违反外键约束的数据库错误。
    /// </summary>
    [Serializable]
    public class DatabaseForeignKeyException : Exception
    {
        public DatabaseForeignKeyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
