namespace VALRELIO.Runtime.Metadata.Model.Entity
{
    /// <summary>
    /// 实体元数据：主键和属性。
    /// </summary>
    public interface IEntityInfo : IRootMetadataObject
    {
        /// <summary>
        /// 主键，没有主键时为 null。
        /// </summary>
        IEntityKeyInfo EntityKey { get; }

        /// <summary>
        /// 按名称取属性，没有时返回 null。
        /// </summary>
        IPropertyInfo this[string propertyName] { get; }

        IPropertyInfo[] GetAllProperties();

        /// <summary>
        /// 实体的扩展数据。
        /// </summary>
        ExtData ExtData { get; }
    }

    /// <summary>
    /// 实体的主键。
    /// </summary>
    public interface IEntityKeyInfo
    {
        /// <summary>
        /// 所属实体的全名。
        /// </summary>
        string EntityName { get; }

        string PropertyName { get; }

        DataType DataType { get; }
    }
}
