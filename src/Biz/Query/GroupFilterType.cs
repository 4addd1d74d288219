namespace VALRELIO.Runtime.Biz.Query
{
    /// <summary>
    /// 组表达式类型
    /// </summary>
    public enum GroupFilterType
    {
        /// <summary>
        /// and运算
        /// </summary>
        And = 0,
        /// <summary>
        /// or运算
        /// </summary>
        Or = 1
    }
}
