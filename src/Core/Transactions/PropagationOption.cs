namespace VALRELIO.Runtime.Core.Transactions
{
    /// <summary>
    /// 事务范围如何加入当前事务。
    /// </summary>
    public enum PropagationOption
    {
        /// <summary>
        /// 加入当前事务，没有时开始新事务。
        /// </summary>
        Required,
        /// <summary>
        /// 总是开始自己的新事务。
        /// </summary>
        RequiresNew,
        /// <summary>
        /// 有事务时加入，没有时不用事务。
        /// </summary>
        Supports,
        /// <summary>
        /// 不用事务。
        /// </summary>
        NotSupported,
        /// <summary>
        /// 必须已有事务。
        /// </summary>
        Mandatory,
        /// <summary>
        /// 不允许已有事务。
        /// </summary>
        Never,
        /// <summary>
        /// 同 Required。
        /// </summary>
        Nested
    }
}
