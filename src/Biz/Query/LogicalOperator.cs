namespace VALRELIO.Runtime.Biz.Query
{
    /// <summary>
    /// 比较时判断匹配模式类型
    /// </summary>
    public enum MatchMode
    {
        /// <summary>
        /// 原生表达式
        /// </summary>
        Raw = 0,
        /// <summary>
        /// 右边类似
        /// </summary>
        RightLike = 1,
        /// <summary>
        /// 左边类似
        /// </summary>
        LeftLike = 2,
        /// <summary>
        /// 两边都匹配
        /// </summary>
        Like = 3
    }

    /// <summary>
    /// 逻辑运算表达式类型
    /// </summary>
    public enum LogicOperator
    {
        /// <summary>
        /// and
        /// </summary>
        And = 0,
        /// <summary>
        /// or
        /// </summary>
        Or = 1,
        /// <summary>
        /// not
        /// </summary>
        Not = 2
    }

    /// <summary>
    /// 表达式比较类型
    /// </summary>
    public enum OperatorType
    {
        /// <summary>
        /// 等于比较的表达式
        /// </summary>
        Equal,

        /// <summary>
        /// 不等于比较的表达式
        /// </summary>
        NotEqual,

        /// <summary>
        /// 大于比较的表达式
        /// </summary>
        GreatThan,

        /// <summary>
        /// 大于等于比较的表达式
        /// </summary>
        GreatEqual,

        /// <summary>
        /// 小于比较的表达式
        /// </summary>
        LessThan,

        /// <summary>
        /// 小于等于比较的表达式
        /// </summary>
        LessEqual,

        /// <summary>
        /// like比较的表达式
        /// </summary>
        Like,

        /// <summary>
        /// not like比较的表达式
        /// </summary>
        NotLike,

        /// <summary>
        /// is null比较的表达式
        /// </summary>
        IsNull = 12,

        /// <summary>
        /// is not null比较的表达式
        /// </summary>
        IsNotNull,

        /// <summary>
        /// in比较的表达式
        /// </summary>
        In,

        /// <summary>
        /// not in比较的表达式
        /// </summary>
        NotIn,

        /// <summary>
        /// between比较的表达式
        /// </summary>
        Between,

        /// <summary>
        /// 表达式包含
        /// </summary>
        Contains,
        /// <summary>
        /// 表达式全部包含
        /// </summary>
        ContainsAll,
        /// <summary>
        /// 表达式任何一个包含
        /// </summary>
        ContainsAny
    }
}
