/*
 * Extension methods that find the query service for an entity's type name, and that load an entity
 * from a string id using the key definition in that service's metadata.
 */
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Biz.Query;
using System.Linq.Expressions;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Biz.Service
{
	public static class EntityServices
	{
		public static IQueryService GetService(this IEntity entity)
		{
			return (IQueryService)ServiceFactory.GetService(entity.GetTypeName());
		}		

		public static IEntity GetEntityByIdString(this IQueryService service, string idValue)
		{
			string metadataName = service.GetMetadataName();
			IEntityInfo entityInfo = MetadataEngineFactory.Engine.GetObject<IEntityInfo>(metadataName);

			// The string id is first turned into a typed key from the entity's key metadata, and
			// that key's value is then wrapped in a KeyCriteria.
			var key = AbstractKey.CreateEntityKey(entityInfo.EntityKey, idValue, true);
			return service.GetEntity(KeyCriteria.FromValue(key.Value));
		}
	}
}
