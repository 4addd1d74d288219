/*
 * Gives shortcuts to the metadata engine for entity and persistent-entity metadata, looked up by
 * name or by class.
 */
using System;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.DataObject
{
    /// <summary>
    /// 取元数据的便捷入口。
    /// </summary>
    public class MetadataHelper
    {
        public static readonly MetadataHelper Instance = new MetadataHelper();

        public static IMetadataEngine GetEngine()
        {
            // The engine is fetched from the factory on every call, not cached here.
            return MetadataEngineFactory.Engine;
        }

        public IEntityInfo GetEntityInfo(string entityName)
        {
            return GetEngine().GetObject<IEntityInfo>(entityName);
        }

        /// <summary>
        /// 实体类（或其包装类）的元数据：元数据名是类上 [Business] 的名称，没有时是类的全名。
        /// </summary>
        public IEntityInfo GetEntityInfo(Type entityType)
        {
            var business = (BusinessAttribute)Attribute.GetCustomAttribute(entityType, typeof(BusinessAttribute));
            // Example: a class Ns.Order without [Business] is looked up under "Ns.Order".
            return GetEntityInfo(business == null ? entityType.FullName : business.MetadataName);
        }

        public IPersistentEntityInfo GetPersistentEntityInfo(string entityName)
        {
            return GetEngine().GetObject<IPersistentEntityInfo>(entityName);
        }
    }
}
