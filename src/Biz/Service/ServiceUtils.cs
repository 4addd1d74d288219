/*
 * Provides helpers for services: a hash code that accepts null, and a builder that turns a key
 * value into an equality condition on the entity's key property, which it looks up in metadata.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Biz.Service
{
    public static class ServiceUtils
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(ServiceUtils));

        internal static int GetHashCode(object value)
        {
            // A null value hashes to 0 instead of throwing.
            if (value == null)
                return 0;
            return value.GetHashCode();
        }       

        internal static Condition FromEntityKey(string entityName, object value)
        {
            var entityInfo = MetadataHelper.Instance.GetEntityInfo(entityName);
            var entityKey = entityInfo.EntityKey;

            // An entity without a key is logged as a warning and then raised as error 000014 with
            // the entity's full name.
            if (entityKey is null)
            {
                logger.WriteTraceLog(LogLevel.Warning, m => m("给定的实体【{0}】没有主键信息", entityInfo.FullName));
                throw new VALRELIOMetadataException("000014$ENTITY_NOT_EXIST_KEY", entityInfo.FullName);
            }
            
            return Condition.Equal(entityKey.PropertyName, value);
        }
    }
}
