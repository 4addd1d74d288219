namespace VALRELIO.Runtime.Metadata.Model.Entity
{
    /// <summary>
    /// 实体元数据。
    /// </summary>
    public interface IEntityInfo : IRootMetadataObject
    {
    }
}
