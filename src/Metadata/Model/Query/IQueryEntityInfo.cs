using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Metadata.Model.Query
{
    /// <summary>
    /// 查询实体：由一段 GSQL 查询定义。
    /// </summary>
    public interface IQueryEntityInfo : IEntityInfo
    {
        string GSql { get; }

        /// <summary>
        /// 查询中是否包含抽象实体；包含时不能创建服务。
        /// </summary>
        bool IncludeAbstractedEntity { get; }
    }

    /// <summary>
    /// 查询实体的属性：查询结果中的一列。
    /// </summary>
    public interface IQueryPropertyInfo : IPropertyInfo
    {
        string ColumnName { get; }
    }
}
