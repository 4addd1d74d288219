namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 有名称的元数据对象。
    /// </summary>
    public interface IMetadataObject
    {
        string Name { get; }
    }

    /// <summary>
    /// 顶层元数据对象的种类。
    /// </summary>
    public enum RootObjectType
    {
        PersistentEntity,
        QueryEntity,
        BizForm,
        BusinessFacadeService,
        BusinessQueryDataService
    }
}
