/*
 * Metadata objects are built from model XML elements. EntityInfo reads the key name, the extension
 * data and the property children, and each concrete class adds what its tag carries, such as a
 * table name or a query text. EntityPropertyInfo.Create chooses the property class: a link
 * attribute gives a LinkPropertyInfo; otherwise, properties of an entity element become persistent
 * properties and those of every other kind become query properties. Several classes also implement
 * a second interface, so EntityKey, Table and Relation return the same object rather than a
 * separate one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 模型文件中的实体：key 属性是主键属性名，ext 是扩展数据。属性是 property 子元素：
    /// name、type（BasicDataType）、column、collection、multilingual、enumType、link（关联实体）、ext。
    /// </summary>
    public abstract class EntityInfo : RootMetadataObject, IEntityInfo, IEntityKeyInfo
    {
        private readonly List<EntityPropertyInfo> _properties;
        private readonly string _keyName;

        protected EntityInfo(IMetadataEngine engine, XmlElement element, RootObjectType objectType)
            : base(engine, element, objectType)
        {
            // A missing key attribute reads as an empty string, which makes EntityKey null.
            _keyName = element.GetAttribute("key");
            ExtData = new ExtData(element.GetAttribute("ext"));
            // Only direct property children are read, in document order, and GetAllProperties
            // keeps that order.
            _properties = element.SelectNodes("property").Cast<XmlElement>().Select(e => EntityPropertyInfo.Create(e, objectType)).ToList();
        }

        public IEntityKeyInfo EntityKey
        {
            get { return _keyName == "" ? null : this; }
        }

        public IPropertyInfo this[string propertyName]
        {
            // This is a linear, case-sensitive search; for duplicate names it returns the first
            // match, and null if there is none.
            get { return _properties.FirstOrDefault(p => p.Name == propertyName); }
        }

        public IPropertyInfo[] GetAllProperties()
        {
            // Each call returns a new array, so changing it does not affect the entity.
            return _properties.ToArray();
        }

        public ExtData ExtData { get; private set; }

        string IEntityKeyInfo.EntityName
        {
            get { return FullName; }
        }

        string IEntityKeyInfo.PropertyName
        {
            get { return _keyName; }
        }

        DataType IEntityKeyInfo.DataType
        {
            // If the key names no property, the indexer returns null and this throws
            // NullReferenceException.
            get { return this[_keyName].DataType; }
        }
    }

    /// <summary>
    /// entity 元素：保存在 table 属性指定的表中的持久化实体，也是以实体名取得的业务数据服务。
    /// </summary>
    public class PersistentEntityInfo : EntityInfo, IPersistentEntityInfo, ITableInfo
    {
        /// <summary>
        /// Entity elements are typed BusinessQueryDataService, and that type is also what makes
        /// Create build PersistentPropertyInfo for their non-link properties.
        /// </summary>
        public PersistentEntityInfo(IMetadataEngine engine, XmlElement element)
            : base(engine, element, RootObjectType.BusinessQueryDataService)
        {
            DbTableName = element.GetAttribute("table");
        }

        public ITableInfo Table
        {
            get { return this; }
        }

        public string DbTableName { get; private set; }

        public IPersistentPropertyInfo[] GetAllPersistentProperties()
        {
            // Link properties are left out, because LinkPropertyInfo does not implement
            // IPersistentPropertyInfo.
            return GetAllProperties().OfType<IPersistentPropertyInfo>().ToArray();
        }
    }

    /// <summary>
    /// service 元素：type 属性是其种类（RootObjectType），服务由标记了 [Business(name)] 的接口取得。
    /// </summary>
    public class ServiceInfo : RootMetadataObject
    {
        /// <summary>
        /// Enum.Parse is case-sensitive and throws ArgumentException when the type attribute is
        /// unknown or missing; the exception propagates out of the MetadataEngine constructor.
        /// </summary>
        public ServiceInfo(IMetadataEngine engine, XmlElement element)
            : base(engine, element, (RootObjectType)Enum.Parse(typeof(RootObjectType), element.GetAttribute("type")))
        {
        }
    }

    /// <summary>
    /// queryEntity 元素：由 gsql 子元素中的查询定义的实体。
    /// </summary>
    public class QueryEntityInfo : EntityInfo, IQueryEntityInfo
    {
        public QueryEntityInfo(IMetadataEngine engine, XmlElement element)
            : base(engine, element, RootObjectType.QueryEntity)
        {
            // element["gsql"] is the first gsql child. If there is none it is null and reading
            // InnerText throws; otherwise leading and trailing whitespace is trimmed.
            GSql = element["gsql"].InnerText.Trim();
            // Only the exact text "true" turns this on.
            IncludeAbstractedEntity = element.GetAttribute("includeAbstractedEntity") == "true";
        }

        public string GSql { get; private set; }

        public bool IncludeAbstractedEntity { get; private set; }
    }

    /// <summary>
    /// namedSqlEntity 元素：由命名语句读出的实体，属性的列是语句结果的列。
    /// </summary>
    public class NamedSqlEntityInfo : EntityInfo
    {
        public NamedSqlEntityInfo(IMetadataEngine engine, XmlElement element)
            : base(engine, element, RootObjectType.NamedSqlEntity)
        {
        }
    }

    /// <summary>
    /// 模型文件中的属性，对应一列（多语言属性每种语言一列：列名_语言）。
    /// </summary>
    public abstract class EntityPropertyInfo : IPropertyInfo, IPropertyExpression
    {
        protected EntityPropertyInfo(XmlElement element)
        {
            Name = element.GetAttribute("name");
            // The type name must match a BasicDataType member exactly, and collection counts only
            // when it is exactly "true".
            DataType = new DataType((BasicDataType)Enum.Parse(typeof(BasicDataType), element.GetAttribute("type")),
                element.GetAttribute("collection") == "true", element.GetAttribute("enumType"));
            ColumnName = element.GetAttribute("column");
            IsMultilingual = element.GetAttribute("multilingual") == "true";
            ExtData = new ExtData(element.GetAttribute("ext"));
        }

        internal static EntityPropertyInfo Create(XmlElement element, RootObjectType objectType)
        {
            if (element.HasAttribute("link"))
            {
                return new LinkPropertyInfo(element);
            }
            // Example: a property without link in a queryEntity or namedSqlEntity becomes a
            // QueryPropertyInfo, while in an entity it becomes a PersistentPropertyInfo.
            return objectType == RootObjectType.BusinessQueryDataService ? (EntityPropertyInfo)new PersistentPropertyInfo(element) : new QueryPropertyInfo(element);
        }

        public string Name { get; private set; }

        public DataType DataType { get; private set; }

        public ExtData ExtData { get; private set; }

        public string ColumnName { get; private set; }

        public bool IsMultilingual { get; private set; }

        public string[] CompileDataFieldExpression(string cultureKey)
        {
            // Example: column "NAME", multilingual, culture "zh" gives ["NAME_zh"]; a property
            // that is not multilingual ignores cultureKey and gives ["NAME"].
            return new[] { IsMultilingual ? ColumnName + "_" + cultureKey : ColumnName };
        }
    }

    public class PersistentPropertyInfo : EntityPropertyInfo, IPersistentPropertyInfo
    {
        public PersistentPropertyInfo(XmlElement element) : base(element) {}
    }

    public class QueryPropertyInfo : EntityPropertyInfo, IQueryPropertyInfo
    {
        public QueryPropertyInfo(XmlElement element) : base(element) {}
    }

    /// <summary>
    /// 关联属性：值是 link 属性指定的实体的主键，保存在 column 列中。
    /// </summary>
    public class LinkPropertyInfo : EntityPropertyInfo, ILinkPropertyInfo, IRelationInfo
    {
        public LinkPropertyInfo(XmlElement element)
            : base(element)
        {
            // Every link property gets this class regardless of entity kind, so a link inside an
            // entity is never an IPersistentPropertyInfo.
            TargetEntityName = element.GetAttribute("link");
        }

        public IRelationInfo Relation
        {
            get { return this; }
        }

        public string TargetEntityName { get; private set; }
    }
}
