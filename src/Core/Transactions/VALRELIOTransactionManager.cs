/*
 * Holds process-wide transaction defaults in mutable static fields: read-committed isolation and a
 * timeout of -1.
 */
using System.Data;

namespace VALRELIO.Runtime.Core.Transactions
{
    /// <summary>
    /// 事务的缺省设置。
    /// </summary>
    public static class VALRELIOTransactionManager
    {
        public static IsolationLevel DefaultIsolationLevel = IsolationLevel.ReadCommitted;

        /// <summary>
        /// 缺省超时（秒），-1 表示不限。
        /// </summary>
        public static int DefaultTimeout = -1;
    }
}
