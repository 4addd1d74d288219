/*
 * Interfaces for entities stored in a table: the table exposes its database name, persistent
 * properties expose their column, and link properties expose a relation with the column and the
 * target entity's full name. PersistentEntityInfo and LinkPropertyInfo implement these by
 * returning themselves for Table and Relation.
 */
namespace VALRELIO.Runtime.Metadata.Model.Entity
{
    /// <summary>
    /// 持久化实体：保存在一张表中。
    /// </summary>
    public interface IPersistentEntityInfo : IEntityInfo
    {
        ITableInfo Table { get; }

        IPersistentPropertyInfo[] GetAllPersistentProperties();
    }

    public interface ITableInfo
    {
        string DbTableName { get; }
    }

    /// <summary>
    /// 保存在一列中的属性。
    /// </summary>
    public interface IPersistentPropertyInfo : IPropertyInfo
    {
        string ColumnName { get; }
    }

    /// <summary>
    /// 关联到另一实体的属性，值是关联实体的主键，保存在关系的列中。
    /// </summary>
    public interface ILinkPropertyInfo : IPropertyInfo
    {
        IRelationInfo Relation { get; }
    }

    public interface IRelationInfo
    {
        string ColumnName { get; }

        /// <summary>
        /// 关联实体的全名。
        /// </summary>
        string TargetEntityName { get; }
    }
}
