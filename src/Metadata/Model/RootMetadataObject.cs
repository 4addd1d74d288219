/*
 * Base for top-level objects read from a model element: it keeps the engine and the kind, and
 * derives the namespace and the short name from the full name.
 */
using System.Xml;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 从模型文件元素读出的顶层元数据对象：name 属性是全名。
    /// </summary>
    public abstract class RootMetadataObject : IRootMetadataObject
    {
        protected RootMetadataObject(IMetadataEngine engine, XmlElement element, RootObjectType objectType)
        {
            Engine = engine;
            ObjectType = objectType;
            FullName = element.GetAttribute("name");
            // The name is split at the last dot: "a.b.Order" gives namespace "a.b" and name
            // "Order"; with no dot the namespace is "" and the name is the whole full name.
            int dot = FullName.LastIndexOf('.');
            Namespace = dot < 0 ? "" : FullName.Substring(0, dot);
            Name = FullName.Substring(dot + 1);
        }

        protected IMetadataEngine Engine { get; private set; }

        public string Name { get; private set; }

        public string Namespace { get; private set; }

        public string FullName { get; private set; }

        public RootObjectType ObjectType { get; private set; }
    }
}
