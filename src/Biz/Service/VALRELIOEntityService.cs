/*
 * Base for entity services. It fixes the entity's full name at construction and holds a data
 * source name, which starts as "default" and can be changed through IEntityServiceConfig.
 */
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Biz.Service
{
	/// <summary>
	/// 实体服务基类
	/// </summary>
	public abstract class VALRELIOEntityService<TKey, TEntity> : VALRELIOService, IGTPEntityService, IGTPEntityService<TKey, TEntity>, IEntityServiceConfig
		where TEntity : IEntity
	{
		private string _entityName;
		/// <summary>
		/// Used until a caller sets DataSourceName, and nothing here checks the new value.
		/// </summary>
		private string _dataSourceName = "default";

		protected VALRELIOEntityService(string entityName) 
		{
            _entityName = entityName;
		}

		#region IEntityServiceConfig

		/// <summary>
		/// 实体对应的数据源名称
		/// </summary>
		public string DataSourceName
		{
			get
			{
				return this._dataSourceName;
			}
			set
			{
				this._dataSourceName = value;
			}
		}

		/// <summary>
		/// 实体全名
		/// </summary>
		public string EntityName
		{
			get { return this._entityName; }
		}

		#endregion
	}
}
