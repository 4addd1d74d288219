/*
 * Adds the namespace, full name and kind by which top-level objects are found and told apart.
 */
namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 模型文件中的顶层元数据对象，以全名（命名空间.名称）查找。
    /// </summary>
    public interface IRootMetadataObject : IMetadataObject
    {
        string Namespace { get; }

        string FullName { get; }

        RootObjectType ObjectType { get; }
    }
}
