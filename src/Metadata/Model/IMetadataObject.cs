/*
 * Gives metadata objects a name and lists the kinds a top-level object can be, which
 * IRootMetadataObject reports.
 */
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
    /// 顶层元数据对象的种类。持久化实体是业务数据服务：以实体名取得它的服务。
    /// </summary>
    public enum RootObjectType
    {
        QueryEntity,
        NamedSqlEntity,
        BizForm,
        BusinessFacadeService,
        BusinessQueryDataService
    }
}
