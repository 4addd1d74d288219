using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Biz.Query.Factory
{
    /// <summary>
    /// 子查询条件类型
    /// </summary>
    public enum SubQueryOperatorType
    {
        /// <summary>
        /// in
        /// </summary>
        In,
        /// <summary>
        /// not in
        /// </summary>
        NotIn,
        /// <summary>
        /// exists
        /// </summary>
        Exists,
        /// <summary>
        /// not exists
        /// </summary>
        NotExists
    }

    /// <summary>
    /// 高级查询条件表达式工厂
    /// </summary>
    public interface IAdvanceFilterFactory : IFilterFactory
    {
        /// <summary>
        /// 主体条件的值为子查询
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="opType">操作符类型</param>
        /// <param name="filter">子查询</param>
        /// <param name="subQuerySelectPropertyName">子查询select的列，比如子选择select xxx_id from t；则此值为xxx_id，列名单独列出方便将来分析中引用</param>
        /// <param name="persistentEntityName">子查询的实体名</param>
        /// <param name="cultureKey">当前子查询实体语言</param>
        /// <returns>表达式实例</returns>
        Filter SubQuery(string propertyName, SubQueryOperatorType opType, Filter filter, string subQuerySelectPropertyName, string persistentEntityName, string cultureKey = null);
    }
}

namespace VALRELIO.Runtime.Biz.Query
{
    /// <summary>
    /// 为当前实体添加额外的连接条件接口
    /// </summary>
    public interface IExtendConditionInfo
    {
        /// <summary>
        /// 连接的条件
        /// </summary>
        VALRELIO.Runtime.EntityService.Conditions.Condition Condition{ get; set; }

        /// <summary>
        /// 连接模式
        /// </summary>
        string JoinSneppet { get; set; }
    }
}
