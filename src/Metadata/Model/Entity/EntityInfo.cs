using System.Xml;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Metadata.Model.Entity
{
    /// <summary>
    /// 模型文件中的 entity 元素。
    /// </summary>
    public class EntityInfo : RootMetadataObject, IEntityInfo
    {
        public EntityInfo(IMetadataEngine engine, XmlElement element)
            : base(engine, element)
        {
        }
    }
}
