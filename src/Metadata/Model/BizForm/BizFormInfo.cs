/*
 * The masterEntity attribute is stored as text and resolved through the engine on every
 * MasterEntity access, so the entity's model can be loaded after the form's.
 */
using System.Xml;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Metadata.Model.BizForm
{
    /// <summary>
    /// 模型文件中的 bizForm 元素，masterEntity 属性是主实体的全名。
    /// </summary>
    public class BizFormInfo : RootMetadataObject, IBizFormInfo
    {
        private readonly string _masterEntity;

        public BizFormInfo(IMetadataEngine engine, XmlElement element)
            : base(engine, element, RootObjectType.BizForm)
        {
            _masterEntity = element.GetAttribute("masterEntity");
        }

        public IEntityInfo MasterEntity
        {
            // An empty or unknown name throws VALRELIOMetadataException, and a name that points to
            // a non-entity object throws the type-mismatch error.
            get { return Engine.GetObject<IEntityInfo>(_masterEntity); }
        }
    }
}
