namespace VALRELIO.Runtime.Metadata.Model.Entity
{
    /// <summary>
    /// 实体的属性。
    /// </summary>
    public interface IPropertyInfo : IMetadataObject
    {
        DataType DataType { get; }

        /// <summary>
        /// 多语言属性每种语言一列：列名_语言。
        /// </summary>
        bool IsMultilingual { get; }

        /// <summary>
        /// 属性的扩展数据（模型文件中 ext 属性，形如 "key:value;key2:value2"）。
        /// </summary>
        ExtData ExtData { get; }
    }
}
