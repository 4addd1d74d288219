/*
 * Transaction modes for service methods. RequiredNew is an alias with RequiresNew's value 1, so
 * the two compare equal.
 */
namespace VALRELIO.Runtime.Metadata.Common
{
    /// <summary>
    /// 服务方法的事务方式。RequiredNew 与 RequiresNew 是同一个值。
    /// </summary>
    public enum TransactionType
    {
        Required,
        RequiresNew,
        RequiredNew = RequiresNew,
        Supports,
        NotSupported,
        Mandatory,
        Never,
        Nested
    }
}
