/*
 * Base for business services. It reports the metadata name from the BusinessAttribute on the
 * runtime class and keeps a ServiceInstance that starts as the object itself. It also gives
 * derived services a helper that deletes another service's entities by filter.
 */
using System;
using System.Reflection;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.Biz.Query;

namespace VALRELIO.Runtime.Biz.Service
{
	/// <summary>
	/// 所有GTP业务类服务均从该类继承
	/// </summary>
	public abstract class VALRELIOService : IService
	{
		private IService _serviceInstance;

		protected internal IService ServiceInstance
		{
			get { return _serviceInstance; }
			set { _serviceInstance = value; }
		}

		public VALRELIOService()
		{
			this._serviceInstance = this;
		}

		string IService.GetMetadataName()
		{
			return this.GetMetadataName();
		}

		protected internal virtual string GetMetadataName()
		{
			// GetType() reads the attribute from the actual derived class, and null comes back
			// when there is none.
			BusinessAttribute attr = (BusinessAttribute)Attribute.GetCustomAttribute(GetType(), typeof(BusinessAttribute));
			if (attr != null) return attr.MetadataName;

			return null;
		}

		protected static int DeleteEntityByFilter(IStronglyTypedService otherService, Filter filter)
		{
			// otherService must also be an IBaseEntityService, whose data source and entity name
			// decide what is deleted.
			var otherBiz = otherService as IBaseEntityService;

			return global::VALRELIO.Runtime.EntityService.EntityServiceUtils.DeleteEntity(otherBiz.DataSourceName, otherBiz.EntityName, filter.ToCondition());
		}
	}
}
