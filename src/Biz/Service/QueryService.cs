/*
 * Read side of an entity service: it keeps the entity's metadata name and a data source name
 * (default "default") and offers count, get by key, get with large-object fields, list, paged list
 * and existence checks. Each non-generic IQueryService member casts and forwards to the generic
 * explicit implementation. Most of those publish Before/After events through Publish around a
 * protected virtual method; ExistByCriteria publishes none. The virtual methods build an IQuery
 * from Criteria or KeyCriteria with CreateQuery, plus an optional projection lookup, and run it
 * through EntityServiceUtils.
 */
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.Biz.Event.Engine;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Model.Query.SelectBuilder;
using VALRELIO.Runtime.NamedSql;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 查询GSQL服务
    /// </summary>
    public abstract class QueryService<TKey, TEntity> : VALRELIOService,
                                                        IQueryService,
                                                        IQueryService<TKey, TEntity>
        where TEntity : IEntity
    {
        /// <summary>
        /// 实体对应的元数据类型名
        /// </summary>
        private string _entityName;

        /// <summary>
        /// 服务所在的数据源名
        /// </summary>
        private string _dataSourceName = "default";

        /// <summary>
        /// logger实例
        /// </summary>
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<QueryService<TKey, TEntity>>();


        /// <summary>
        /// 使用实体类型名初始化构造器
        /// </summary>
        /// <param name="entityName">类型名</param>
        protected QueryService(string entityName)
        {
            // The entity name is fixed at construction. It serves both as the metadata lookup name
            // and as the metadata name published with every event.
            _entityName = entityName;
        }

        #region IService 的实现

        /// <summary>
        /// 获取该服务器对应的元数据类型名
        /// </summary>
        /// <returns></returns>
        protected internal override string GetMetadataName()
        {
            // Publish sends this value as the metadata name, so event handlers are keyed by the
            // entity name.
            return _entityName;
        }

        /// <summary>
        /// 事件发布
        /// </summary>
        /// <param name="eventName">事件名称</param>
        /// <param name="methodName">方法名称</param>
        /// <param name="type">方式</param>
        /// <param name="dict">要发布的数据</param>
        protected internal void Publish(string eventName, string methodName, EventType type,
                                        IDictionary<string, object> dict)
        {
            // The service itself is passed as the event source. Before and After calls from one
            // operation share the same dict instance.
            EventEngine.Publish(this, eventName, methodName, GetMetadataName(), type, dict);
        }

        #endregion

        /// <summary>
        /// The lookup stays null when criteria is null or names no properties; a null lookup is
        /// passed on to EntityServiceUtils as is.
        /// </summary>
        private IQuery CreateQuery(Criteria criteria, bool includeOrderBy, out ProjectionLookup lookup)
        {
            lookup = null;
            var entityType = MetadataHelper.Instance.GetEntityInfo(_entityName);
            if (criteria == null)
            {
                // A null criteria gives an unfiltered query over the whole entity.
                return QueryFactory.Create(entityType, DataSourceName);
            }
            var properties = criteria.Properties;
            if (properties != null && properties.Length > 0)
            {
                lookup = new ProjectionLookup();
                foreach (var property in properties)
                {
                    // Each requested property adds an include or exclude projection by relation
                    // path and property name; for example, two properties give a lookup with two
                    // entries.
                    lookup.AddProjection(property.Include ? ProjectionMode.Include : ProjectionMode.Exclude, property.RelationPath, property.PropertyName);
                }
            }
            // Counts and existence checks pass includeOrderBy false, because ordering does not
            // change how many rows match.
            return criteria.ToQuery(entityType, includeOrderBy, DataSourceName);
        }


        /// <summary>
        /// 创建实体查询
        /// </summary>
        /// <param name="criteria"></param>
        /// <param name="lookup"></param>
        /// <returns></returns>
        private IQuery CreateQuery(KeyCriteria criteria, out ProjectionLookup lookup)
        {
            var entityType = MetadataHelper.Instance.GetEntityInfo(_entityName);

            lookup = null;
            // The null assigned just before is always replaced by the key criteria's own lookup.
            lookup = criteria.GetLookup();
            // Key queries ignore includeOrderBy, since they target a single key.
            return criteria.ToQuery(entityType, DataSourceName);
        }

        #region IQueryService members

        /// <summary>
        /// 获取服务对应的实体名称
        /// </summary>
        public string EntityName
        {
            get
            {
                return _entityName;
            }
        }

        /// <summary>
        /// 获取或设置数据源名称
        /// </summary>
        /// <value></value>
        public string DataSourceName
        {
            get
            {
                return _dataSourceName;
            }
            set
            {
                // A new value takes effect for every later query and write made through this
                // service, including the neighbour lookups in derived services.
                _dataSourceName = value;
            }
        }

        #endregion

        #region IQueryService members

        /// <summary>
        /// 返回符合特定条件的实体个数
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>查询到的实体个数</returns>
        int IQueryService.GetEntityListCount(Criteria criteria)
        {
            // Forwarding through the generic interface keeps the BeforeQuery/AfterQuery events;
            // the protected GetEntityListCount would skip them.
            return ((IQueryService<TKey, TEntity>)this).GetEntityListCount(criteria);
        }

        /// <summary>
        /// 获取所有的符合条件的实体
        /// </summary>
        /// <param name="key">主键查询条件</param>
        /// <returns>查询到的实体集合</returns>
        IEntity IQueryService.GetEntity(KeyCriteria key)
        {
            // The cast throws InvalidCastException when the key criteria's key type is not TKey.
            return ((IQueryService<TKey, TEntity>)this).GetEntity((KeyCriteria<TKey>)key);
        }

        /// <summary>
        /// 根据特定查询条件和大字段指定获取实体的一个或者多个大数据字段
        /// </summary>
        /// <param name="key">要查询的目标实体的主键</param>
        /// <param name="lobs">指定要获取的大字段类型属性名</param>
        /// <returns>查询到的实体集合</returns>
        IEntity IQueryService.GetEntityWithLob(KeyCriteria key, string[] lobs)
        {
            return ((IQueryService<TKey, TEntity>)this).GetEntityWithLob((KeyCriteria<TKey>)key, lobs);
        }

        /// <summary>
        /// 获取所有的符合条件的实体
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>查询到的实体集合</returns>
        IList IQueryService.GetEntityList(Criteria criteria)
        {
            // The protected GetEntityList returns a List<TEntity>, which also implements the
            // non-generic IList. An override returning a type without IList would make this cast
            // throw.
            return (IList)((IQueryService<TKey, TEntity>)this).GetEntityList(criteria);
        }

        /// <summary>
        /// 获取所有的符合条件的实体并形成一个分页列表
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">指定页面索引</param>
        /// <param name="needCount">是否需要获取总数</param>
        /// <returns>查询到的分页实体列表</returns>
        IPagedList IQueryService.GetPagedEntityList(Criteria criteria, int pageSize, int pageIndex, bool needCount)
        {
            return (IPagedList)((IQueryService<TKey, TEntity>)this).GetPagedEntityList(criteria, pageSize, pageIndex, needCount);
        }

        /// <summary>
        /// 根据主键判断实体在数据库中是否存在
        /// </summary>
        /// <param name="key">要判断的主键</param>
        /// <returns></returns>
        bool IQueryService.Exist(KeyCriteria key)
        {
            // Existence by key publishes BeforeExist/AfterExist rather than the query events.
            return ((IQueryService<TKey, TEntity>)this).Exist((KeyCriteria<TKey>)key);
        }
        /// <summary>
        /// 根据条件判断实体在数据库中是否存在
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        bool IQueryService.ExistByCriteria(Criteria criteria)
        {
            return ((IQueryService<TKey, TEntity>)this).ExistByCriteria(criteria);
        }
        #endregion

        #region IQueryService<TKey, TEntity> members

        /// <summary>
        /// 返回符合特定条件的实体个数
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>查询到的实体个数</returns>
        int IQueryService<TKey, TEntity>.GetEntityListCount(Criteria criteria)
        {
            // Handlers find the criteria under "criteria"; the criteria may be null, which the
            // count treats as "all rows".
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("criteria", criteria);

            this.Publish("BeforeQuery", "GetEntityListCount", EventType.Before, dict);

            // An explicit interface member cannot be called by its simple name, so this binds to
            // the protected virtual method. If it throws, AfterQuery is not published.
            int entityListCount = GetEntityListCount(criteria);

            this.Publish("AfterQuery", "GetEntityListCount", EventType.After, dict);

            return entityListCount;
        }

        /// <summary>
        /// 根据主键获取实体
        /// </summary>
        /// <param name="key">主键</param>
        /// <returns>获取到的实体</returns>
        TEntity IQueryService<TKey, TEntity>.GetEntity(KeyCriteria<TKey> key)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("key", key);

            this.Publish("BeforeQuery", "GetEntity", EventType.Before, dict);

            // The protected GetEntity applies the key criteria's own projection lookup.
            TEntity result = GetEntity(key);

            this.Publish("AfterQuery", "GetEntity", EventType.After, dict);

            return result;
        }

        /// <summary>
        /// 根据key和大字段定义信息获取实体
        /// </summary>
        /// <param name="key">要查询的目标实体的主键</param>
        /// <param name="lobs">指定要获取的大字段类型属性名</param>
        /// <returns>查询到的实体集合</returns>
        TEntity IQueryService<TKey, TEntity>.GetEntityWithLob(KeyCriteria<TKey> key, string[] lobs)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("key", key);
            // Handlers see the requested large-object property names under "lobs" next to the key.
            dict.Add("lobs", lobs);

            this.Publish("BeforeQuery", "GetEntityWithLob", EventType.Before, dict);

            TEntity result = GetEntityWithLob(key, lobs);

            this.Publish("AfterQuery", "GetEntityWithLob", EventType.After, dict);

            return result;
        }

        /// <summary>
        /// 获取所有的符合条件的实体
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>查询到的实体集合</returns>
        IList<TEntity> IQueryService<TKey, TEntity>.GetEntityList(Criteria criteria)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("criteria", criteria);

            this.Publish("BeforeQuery", "GetEntityList", EventType.Before, dict);

            IList<TEntity> result = GetEntityList(criteria);

            this.Publish("AfterQuery", "GetEntityList", EventType.After, dict);

            return result;
        }

        /// <summary>
        /// 获取所有的符合条件的实体并形成一个分页列表
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">指定页面索引</param>
        /// <param name="needCount">是否需要获取总数</param>
        /// <returns>查询到的分页实体列表</returns>
        IPagedList<TEntity> IQueryService<TKey, TEntity>.GetPagedEntityList(Criteria criteria, int pageSize,
                                                              int pageIndex,
                                                              bool needCount)
        {

            IDictionary<string, object> dict = new Dictionary<string, object>();
            // Only the criteria goes into the payload; page size, page index and needCount are not
            // visible to handlers.
            dict.Add("criteria", criteria);

            this.Publish("BeforeQuery", "GetPagedEntityList", EventType.Before, dict);

            // The count returned is -1 when needCount is false.
            PagedList<TEntity> result = GetPagedEntityList(criteria, pageSize, pageIndex, needCount);

            this.Publish("AfterQuery", "GetPagedEntityList", EventType.After, dict);

            return result;
        }

        /// <summary>
        /// 根据主键判断实体在数据库中是否存在
        /// </summary>
        /// <param name="key">要判断的主键</param>
        /// <returns></returns>
        bool IQueryService<TKey, TEntity>.Exist(KeyCriteria<TKey> key)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("key", key);

            // Handlers for existence checks subscribe to BeforeExist/AfterExist, not
            // BeforeQuery/AfterQuery.
            this.Publish("BeforeExist", "Exist", EventType.Before, dict);

            bool isexist = Exist(key);

            this.Publish("AfterExist", "Exist", EventType.After, dict);

            return isexist;
        }
        /// <summary>
        /// 根据条件判断实体是否存在
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        bool IQueryService<TKey, TEntity>.ExistByCriteria(Criteria criteria)
        {
            // Unlike Exist by key, this publishes no events and goes straight to the protected
            // check.
            return Exist(criteria);
        }

        #endregion


        #region Actual data access methods

        /// <summary>
        /// 返回符合特定条件的实体个数
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>查询到的实体个数</returns>
        protected virtual int GetEntityListCount(Criteria criteria)
        {
            ProjectionLookup lookup;
            // The projection lookup is not needed for a count, so it is discarded.
            IQuery query = CreateQuery(criteria, false, out lookup);
            return EntityServiceUtils.Count(DataSourceName, query);
        }

        /// <summary>
        /// 根据主键获取实体
        /// </summary>
        /// <param name="key">主键</param>
        /// <returns>获取到的实体</returns>
        protected virtual TEntity GetEntity(KeyCriteria<TKey> key)
        {
            ProjectionLookup lookup;
            IQuery query = CreateQuery(key, out lookup);
            // The lookup limits which properties are filled on the loaded entity.
            return EntityServiceUtils.SelectEntity<TEntity>(DataSourceName, query, lookup);

        }

        /// <summary>
        /// 根据key和大字段定义信息获取实体
        /// </summary>
        /// <param name="key">要查询的目标实体的主键</param>
        /// <param name="lobs">指定要获取的大字段类型属性名</param>
        /// <returns>查询到的实体集合</returns>
        protected virtual TEntity GetEntityWithLob(KeyCriteria<TKey> key, string[] lobs)
        {
            ProjectionLookup lookup;
            IQuery query = CreateQuery(key, out lookup);
            var entity = EntityServiceUtils.SelectEntity<TEntity>(DataSourceName, query, lookup);
            // A missing entity returns default(TEntity) before any large-object loading is tried.
            if (entity == null)
                return default(TEntity);

            //执行赋值操作
            if (lobs != null && lobs.Length > 0)
            {
                // The listed large-object properties are loaded in a second step onto the same
                // entity; with null or empty lobs, the entity is returned as the first select
                // filled it.
                EntityServiceUtils.ExpandLobProperties(DataSourceName, entity, lobs);
            }
            return entity;
        }

        /// <summary>
        /// 获取所有的符合条件的实体
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>查询到的实体集合</returns>
        protected virtual IList<TEntity> GetEntityList(Criteria criteria)
        {
            ProjectionLookup lookup;
            IQuery query = CreateQuery(criteria, true, out lookup);
            IList<TEntity> resultList = EntityServiceUtils.SelectEntityList<TEntity>(DataSourceName, query, lookup);
            // The results are copied into a new List<TEntity>, so callers always get a modifiable
            // list separate from the one EntityServiceUtils returned.
            return new List<TEntity>(resultList);
        }

        /// <summary>
        /// 获取所有的符合条件的实体并形成一个分页列表
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">指定页面索引</param>
        /// <param name="needCount">是否需要获取总数</param>
        /// <returns>查询到的分页实体列表</returns>
        protected virtual PagedList<TEntity> GetPagedEntityList(Criteria criteria, int pageSize, int pageIndex,
                                                       bool needCount)
        {
            ProjectionLookup lookup;
            IQuery query = CreateQuery(criteria, true, out lookup);
            //带不带count
            int count = -1;
            bool isGreatThanMaxCount = false;
            // The count runs only on request; otherwise it stays -1.
            if (needCount)
            {
                count = EntityServiceUtils.Count(DataSourceName, query);
                // A positive MaxResultCount caps the reported total and sets the flag. For
                // example, a maximum of 1000 with 1500 matches reports 1000 and true; zero or less
                // means no cap.
                if (query.MaxResultCount > 0 && count > query.MaxResultCount)
                {
                    count = query.MaxResultCount;
                    isGreatThanMaxCount = true;
                }
            }
            //分页大小
            var startIndex = pageIndex * pageSize + ((query is IPlainQuery) ? 1 : 0);
            // pageIndex is zero-based and the start index is pageIndex * pageSize, plus one for an
            // IPlainQuery. For example, page 2 of size 20 starts at 40, or at 41 for an
            // IPlainQuery.
            IList<TEntity> resultList = EntityServiceUtils.SelectEntityList<TEntity>(DataSourceName, query,
                                                                                     startIndex, pageSize, lookup);
            // The paged list carries the possibly capped count, -1 when no count was taken,
            // together with the page settings it was built from.
            return new PagedList<TEntity>(resultList, count, pageSize, pageIndex, isGreatThanMaxCount);
        }

        /// <summary>
        /// 根据主键判断实体在数据库中是否存在
        /// </summary>
        /// <param name="key">要判断的主键</param>
        /// <returns></returns>
        protected virtual bool Exist(KeyCriteria<TKey> key)
        {
            ProjectionLookup lookup;
            IQuery query = CreateQuery(key, out lookup);
            // The key query is counted, and any row means the entity exists.
            return EntityServiceUtils.Count(DataSourceName, query) > 0;
        }

        /// <summary>
        /// 根据条件判断查询条件所指向的实体数据库中是否存在
        /// </summary>
        /// <param name="criteria">条件</param>
        /// <returns></returns>
        protected virtual bool Exist(Criteria criteria)
        {
            ProjectionLookup lookup;
            IQuery query = CreateQuery(criteria, false, out lookup);
            // Without order by; a null criteria counts every row, so this returns true whenever
            // the entity has any data.
            return EntityServiceUtils.Count(DataSourceName, query) > 0;
        }
        #endregion
    }
}
