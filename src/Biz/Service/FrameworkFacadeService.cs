/*
 * Runs batch insert, update, delete and save calls over entities of mixed types. Each entity's own
 * service is looked up by type name and called one entity at a time. Entities whose service isn't
 * an IBaseEntityService are skipped. Entity creation goes straight to EntityFactory.
 */
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Cache;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Service
{
	/// <summary>
	/// 框架系统服务，主要提供一些框架本身功能实现的方法
	/// </summary>
	[Business("VALRELIO.Runtime.Metadata.FrameworkBusinessService", MetadataRuntimeType.StronglyType)]
	public class FrameworkFacadeService : VALRELIOService, IFrameworkFacadeService
	{
		#region IFrameworkService 成员

		IEntity IFrameworkFacadeService.CreateEntity(string entityName)
		{
			return CreateEntity(entityName);
		}

		/// <summary>
		/// 创建一个指定类型的实体
		/// </summary>
		private IEntity CreateEntity(string entityName)
		{
			return EntityFactory.CreateEntity(entityName);
		}

		#endregion

		#region IFrameworkService 成员


		/// <summary>
		/// Returns one "old,new" key string per input, in input order, skipped entities included.
		/// For example, no key before and key 42 after gives ",42", and an unchanged key 7 gives
		/// "7,7".
		/// </summary>
		public string[] InsertEntityList(IEntity[] entityList)
		{
			string[] keys = new string[entityList.Length];

			for (int i = 0; i < entityList.Length; i++)
			{
				IEntity entity = entityList[i];

				IEntityKey sourceKey = entity.GetEntityKey();
				// Read before InsertEntity, so the string can show the key both before and after
				// the call.
				string oldKey = (sourceKey == null) ? "" : sourceKey.Value.ToString();


				IService service = ServiceFactory.GetService(entity.GetTypeName());
				if (service is IBaseEntityService)
				{
					((service as IBaseEntityService)).InsertEntity(entity);
				}

				keys[i] = oldKey + "," + entity.GetEntityKey()?.Value;
			}

			return keys;
		}

		/// <summary>
		/// Every entity needs a key here, because its value is read without a null check.
		/// </summary>
		public void DeleteEntityList(IEntity[] entityList)
		{
			foreach (IEntity entity in entityList)
			{
				IService service = ServiceFactory.GetService(entity.GetTypeName());
				if (service is IBaseEntityService)
				{
					((service as IBaseEntityService)).DeleteEntity(KeyCriteria.FromValue(entity.GetEntityKey().Value));
				}
			}
		}

		public void UpdateEntityList(IEntity[] entityList)
		{
			foreach (IEntity entity in entityList)
			{
				IService service = ServiceFactory.GetService(entity.GetTypeName());
				if (service is IBaseEntityService)
				{
					((service as IBaseEntityService)).UpdateEntity(entity);
				}
			}
		}

        public void SaveChanges(IEntity[] entityList)
        {
            foreach (IEntity entity in entityList)
            {
                IService service = ServiceFactory.GetService(entity.GetTypeName());
                // SaveChanges takes an IBaseEntity, so a handled entity of any other kind makes
                // the cast throw.
                if (service is IBaseEntityService)
                {
                    ((service as IBaseEntityService)).SaveChanges((IBaseEntity)entity);
                }
            }
        }

		#endregion
	}
}
