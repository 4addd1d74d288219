using System;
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
            return MetadataEngineFactory.Engine;
        }

        public IEntityInfo GetEntityInfo(string entityName)
        {
            return GetEngine().GetObject<IEntityInfo>(entityName);
        }

        /// <summary>
        /// 实体类的元数据：元数据名是类的全名。
        /// </summary>
        public IEntityInfo GetEntityInfo(Type entityType)
        {
            return GetEntityInfo(entityType.FullName);
        }

        public IPersistentEntityInfo GetPersistentEntityInfo(string entityName)
        {
            return GetEngine().GetObject<IPersistentEntityInfo>(entityName);
        }
    }
}
