/*
 * Resolves a metadata name to an entity class and instantiates it, falling back to SimpleEntity.
 */
using System;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.DataObject.Entity
{
    /// <summary>
    /// 按元数据名创建实体：元数据名是实体类的全名；没有实体类时创建 SimpleEntity。
    /// </summary>
    public static class EntityFactory
    {
        public static Type GetRuntimeClass(string metadataName)
        {
            Type type = RuntimeResolver.ResolveRuntimeType(metadataName, false);
            // Falls back also when the resolved type does not derive from AbstractEntity.
            return type != null && typeof(AbstractEntity).IsAssignableFrom(type) ? type : typeof(SimpleEntity);
        }

        public static AbstractEntity CreateEntity(string metadataName)
        {
            Type type = GetRuntimeClass(metadataName);
            // Other classes are created through their parameterless constructor.
            return type == typeof(SimpleEntity) ? new SimpleEntity(metadataName) : (AbstractEntity)Activator.CreateInstance(type);
        }
    }
}
