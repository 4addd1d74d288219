/*
 * Adds writes (insert, update, save changes, delete) and neighbour navigation (first, last,
 * previous, next) on top of the query service for one entity. Each non-generic interface member
 * casts its arguments and forwards to the matching generic explicit implementation. That
 * implementation publishes a Before event, calls a protected virtual method that does the database
 * work through EntityServiceUtils, then publishes an After event. Subclasses can override the
 * virtual methods and still keep the events. Navigation runs through GetEntityID, which builds
 * table, key column, filter and order text for an IAdjacentEntityService named-SQL statement;
 * GetEntity then loads the found key through ServiceInstance.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Biz.Event.Engine;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Model.Query.SelectBuilder;
using VALRELIO.Runtime.NamedSql;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 实体基本服务
    /// </summary>
    [Business("VALRELIO.Runtime.Metadata.BaseEntity")]
    public class BaseEntityService<TKey, TEntity> : QueryService<TKey, TEntity>,
                                                    IBaseEntityService, IBaseEntityService<TKey, TEntity>
        where TEntity : IEntity
    {
        /// <summary>
        /// 日志实例
        /// </summary>
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<BaseEntityService<TKey, TEntity>>();

        /// <summary>
        /// 使用实体名初始化构造器
        /// </summary>
        /// <param name="entityName">实体名</param>
        protected BaseEntityService(string entityName) : base(entityName) { }
        #region IBaseEntityService members

        /// <summary>
        /// 获取相邻实体的ID信息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        object IBaseEntityService.GetPreviousID(KeyCriteria key, string metadataName,
                                                 Criteria criteria)
        {
            // The cast to KeyCriteria<TKey> throws InvalidCastException when the caller's key
            // criteria carries another key type. Forwarding through the generic interface, not the
            // protected method, is what makes any events fire.
            return ((IBaseEntityService<TKey, TEntity>)this).GetPreviousID((KeyCriteria<TKey>)key, metadataName, criteria);
        }

        /// <summary>
        /// 获取相邻实体的ID信息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        object IBaseEntityService.GetNextID(KeyCriteria key, string metadataName,
                                             Criteria criteria)
        {
            // Same forwarding as GetPreviousID, with ">" chosen in the generic implementation
            // instead of "<".
            return ((IBaseEntityService<TKey, TEntity>)this).GetNextID((KeyCriteria<TKey>)key, metadataName, criteria);
        }

        /// <summary>
        /// 获取相邻实体
        /// </summary>
        /// <param name="key"></param>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        IEntity IBaseEntityService.GetPreviousEntity(KeyCriteria key, string metadataName,
                                                      Criteria criteria)
        {
            // The result is TEntity, returned here as IEntity; a missing neighbour comes back as
            // default(TEntity).
            return ((IBaseEntityService<TKey, TEntity>)this).GetPreviousEntity((KeyCriteria<TKey>)key, metadataName,
                                                          criteria);
        }

        /// <summary>
        /// 获取相邻实体
        /// </summary>
        /// <param name="key"></param>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        IEntity IBaseEntityService.GetNextEntity(KeyCriteria key, string metadataName, Criteria criteria)
        {
            return ((IBaseEntityService<TKey, TEntity>)this).GetNextEntity((KeyCriteria<TKey>)key, metadataName, criteria);
        }

        /// <summary>
        /// 获取相邻实体
        /// </summary>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        IEntity IBaseEntityService.GetFirstEntity(string metadataName, Criteria criteria)
        {
            // No key is passed on, so the generic side asks for the top ID instead of a neighbour
            // of a given row.
            return ((IBaseEntityService<TKey, TEntity>)this).GetFirstEntity(metadataName, criteria);
        }

        /// <summary>
        /// 获取相邻实体
        /// </summary>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        IEntity IBaseEntityService.GetLastEntity(string metadataName, Criteria criteria)
        {
            return ((IBaseEntityService<TKey, TEntity>)this).GetLastEntity(metadataName, criteria);
        }

        /// <summary>
        /// 删除指定主键的实体
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <returns>该操作影响的实体个数</returns>
        int IBaseEntityService.DeleteEntity(KeyCriteria key)
        {
            // Going through the generic interface rather than the protected virtual DeleteEntity
            // is what wraps the delete in BeforeDelete/AfterDelete events.
            return ((IBaseEntityService<TKey, TEntity>)this).DeleteEntity((KeyCriteria<TKey>)key);
        }

        /// <summary>
        /// 往数据库中插入一个实体对象
        /// </summary>
        /// <param name="entity">要插入的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        object IBaseEntityService.InsertEntity(IEntity entity)
        {
            // The cast to TEntity throws if the entity is of another type; the TKey key returned
            // by the generic insert is boxed into object.
            return ((IBaseEntityService<TKey, TEntity>)this).InsertEntity((TEntity)entity);
        }

        /// <summary>
        /// 修改数据库中指定的实体对象
        /// </summary>
        /// <param name="entity">要修改的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        int IBaseEntityService.UpdateEntity(IEntity entity)
        {
            return ((IBaseEntityService<TKey, TEntity>)this).UpdateEntity((TEntity)entity);
        }

        /// <summary>
        /// 保存数据变化
        /// </summary>
        /// <param name="entity">要保存的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        int IBaseEntityService.SaveChanges(IBaseEntity entity)
        {
            // The parameter is IBaseEntity but the generic method needs TEntity, so an IBaseEntity
            // that is not a TEntity fails at this cast.
            return ((IBaseEntityService<TKey, TEntity>)this).SaveChanges((TEntity)entity);
        }
        #endregion

        #region Actual data access methods

        /// <summary>
        /// 获取相邻实体
        /// </summary>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        TEntity IBaseEntityService<TKey, TEntity>.GetFirstEntity(string metadataName, Criteria criteria)
        {
            // A null key and ">" make GetEntityID use ascending order and the "min" aggregate,
            // giving the first row under the criteria's sorts and filter.
            return GetEntity(null, metadataName, criteria, ">");
        }

        /// <summary>
        /// 获取相邻实体
        /// </summary>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        TEntity IBaseEntityService<TKey, TEntity>.GetLastEntity(string metadataName, Criteria criteria)
        {
            // The same null key with "<" switches to descending order and "max", giving the last
            // row.
            return GetEntity(null, metadataName, criteria, "<");
        }

        /// <summary>
        /// 获取相邻实体
        /// </summary>
        /// <param name="key"></param>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        TEntity IBaseEntityService<TKey, TEntity>.GetPreviousEntity(KeyCriteria<TKey> key, string metadataName, Criteria criteria)
        {
            // "<" asks for the row just before the given key in the criteria's order; if there is
            // none, the result is default(TEntity).
            return GetEntity(key, metadataName, criteria, "<");
        }

        /// <summary>
        /// 获取相邻实体
        /// </summary>
        /// <param name="key"></param>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        TEntity IBaseEntityService<TKey, TEntity>.GetNextEntity(KeyCriteria<TKey> key, string metadataName,
                                                     Criteria criteria)
        {
            // ">" asks for the row just after the given key.
            return GetEntity(key, metadataName, criteria, ">");
        }


        /// <summary>
        /// 获取相邻实体的ID信息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        object IBaseEntityService<TKey, TEntity>.GetPreviousID(KeyCriteria<TKey> key, string metadataName,
                                                                 Criteria criteria)
        {
            // Returns only the neighbour's key value as read from the database, possibly null,
            // without converting it to TKey.
            return GetEntityID(key, metadataName, criteria, "<");
        }

        /// <summary>
        /// 获取相邻实体的ID信息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="metadataName"></param>
        /// <param name="criteria"></param>
        /// <returns></returns>
        object IBaseEntityService<TKey, TEntity>.GetNextID(KeyCriteria<TKey> key, string metadataName,
                                                             Criteria criteria)
        {
            // Same as GetPreviousID with the opposite direction.
            return GetEntityID(key, metadataName, criteria, ">");
        }


        /// <summary>
        /// 删除指定主键的实体
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <returns>该操作影响的实体个数</returns>
        int IBaseEntityService<TKey, TEntity>.DeleteEntity(KeyCriteria<TKey> key)
        {
            // The event payload holds the key under "key". The same dictionary goes to both Before
            // and After, so a value a Before handler puts in it is still there for the After
            // handlers.
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("key", key);

            int result = 0;
            // The check is on the runtime type. A subclass that implements Tree.ITreeService
            // publishes only the Tree-prefixed events and never the plain ones.
            if (typeof(Tree.ITreeService).IsAssignableFrom(GetType()))
            {
                this.Publish("BeforeTreeDelete", "DeleteEntity", EventType.Before, dict);

                // An explicit interface member cannot be called by its simple name, so this binds
                // to the protected virtual DeleteEntity, not back to this method. If it throws,
                // the After event is not published.
                result = DeleteEntity(key);

                this.Publish("AfterTreeDelete", "DeleteEntity", EventType.After, dict);
            }
            else {
                this.Publish("BeforeDelete", "DeleteEntity", EventType.Before, dict);

                result = DeleteEntity(key);

                this.Publish("AfterDelete", "DeleteEntity", EventType.After, dict);
            }
            return result;
        }

       
        /// <summary>
        /// 插入实体对象
        /// </summary>
        /// <param name="entity">要插入的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        TKey IBaseEntityService<TKey, TEntity>.InsertEntity(TEntity entity)
        {
            // default(TKey) is always replaced, because one of the two branches below always runs.
            TKey result = default(TKey);
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("entity", entity);

            // The Tree check works the same way as in DeleteEntity; handlers find the entity under
            // "entity".
            if (typeof(Tree.ITreeService).IsAssignableFrom(GetType()))
            {
                this.Publish("BeforeTreeInsert", "InsertEntity", EventType.Before, dict);

                // The key returned comes from the entity after the insert, via the protected
                // InsertEntity.
                result = InsertEntity(entity);

                this.Publish("AfterTreeInsert", "InsertEntity", EventType.After, dict);
            }
            else {
                this.Publish("BeforeInsert", "InsertEntity", EventType.Before, dict);

                result = InsertEntity(entity);

                this.Publish("AfterInsert", "InsertEntity", EventType.After, dict);
            }
            return result;
        }

        /// <summary>
        /// 修改指定实体对象
        /// </summary>
        /// <param name="entity">要修改的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        int IBaseEntityService<TKey, TEntity>.UpdateEntity(TEntity entity)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("entity", entity);
            // The -1 is always overwritten by one of the branches.
            int result = -1;
            if (typeof(Tree.ITreeService).IsAssignableFrom(GetType()))
            {
                this.Publish("BeforeTreeUpdate", "UpdateEntity", EventType.Before, dict);

                result = UpdateEntity(entity);

                this.Publish("AfterTreeUpdate", "UpdateEntity", EventType.After, dict);
            }
            else {
                this.Publish("BeforeUpdate", "UpdateEntity", EventType.Before, dict);

                result = UpdateEntity(entity);

                this.Publish("AfterUpdate", "UpdateEntity", EventType.After, dict);
            }
            return result;
        }

        /// <summary>
        /// 保存数据变化
        /// </summary>
        /// <param name="entity">要保存的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        int IBaseEntityService<TKey, TEntity>.SaveChanges(TEntity entity)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("entity", entity);
            int result = -1;
            if (typeof(Tree.ITreeService).IsAssignableFrom(GetType()))
            {
                // SaveChanges reuses the update event names; handlers can tell it apart from
                // UpdateEntity only by the method name "SaveChanges" passed with the event.
                this.Publish("BeforeTreeUpdate", "SaveChanges", EventType.Before, dict);

                result = SaveChanges(entity);

                this.Publish("AfterTreeUpdate", "SaveChanges", EventType.After, dict);
            }
            else {
                this.Publish("BeforeUpdate", "SaveChanges", EventType.Before, dict);

                result = SaveChanges(entity);

                this.Publish("AfterUpdate", "SaveChanges", EventType.After, dict);
            }
            return result;
        }

        /// <summary>
        /// 实际的删除指定主键的实体方法
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <returns>该操作影响的实体个数</returns>
        protected virtual int DeleteEntity(KeyCriteria<TKey> key)
        {
            // key.Key is read directly, so a null key throws here. The key value becomes a
            // condition on this service's entity.
            Condition condition = ServiceUtils.FromEntityKey(EntityName, key.Key);
            // Returns the count reported by EntityServiceUtils.DeleteEntity for that condition.
            return EntityServiceUtils.DeleteEntity(DataSourceName, EntityName, condition);
        }

        /// <summary>
        /// 实际的往数据库中插入一个实体对象的方法
        /// </summary>
        /// <param name="entity">要插入的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        protected virtual TKey InsertEntity(TEntity entity)
        {
            // The count from the insert is ignored. The key is read back from the entity
            // afterwards, and the unboxing cast to TKey throws if the stored value's type is not
            // exactly TKey, for example a boxed int when TKey is long.
            EntityServiceUtils.InsertEntity(DataSourceName, entity);
            return (TKey)entity.GetEntityKey().Value;
        }

        /// <summary>
        /// 实际的往数据库中修改一个实体对象的方法
        /// </summary>
        /// <param name="entity">要修改的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        protected virtual int UpdateEntity(TEntity entity)
        {
            return EntityServiceUtils.UpdateEntity(DataSourceName, entity, new string[0]);
        }

        /// <summary>
        /// 实际的往数据库中保存实体变化的方法
        /// </summary>
        /// <param name="entity">要保存的实体对象</param>
        /// <returns>该操作影响的实体个数</returns>
        protected virtual int SaveChanges(TEntity entity)
        {
            // TEntity is only constrained to IEntity, so this cast throws for entities that do not
            // implement IBaseEntity.
            return EntityServiceUtils.SaveEntityChanges(DataSourceName, (IBaseEntity)entity);
        }

        /// <summary>
        /// 根据条件删除实体
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected int DeleteEntityByFilter(Filter filter)
        {
            // Deletes every row matching the filter, with no Before/After events, unlike
            // DeleteEntity.
            return EntityServiceUtils.DeleteEntity(DataSourceName, EntityName, filter.ToCondition());
        }

        #endregion

        #region Private Method
        /// <summary>
        /// 获取相邻实体的主键值
        /// </summary>
        /// <param name="key">主键</param>
        /// <param name="entityName"> </param>
        /// <param name="criteria"></param>
        /// <param name="next">是取后一个（>）还是前一个（<）</param>
        /// <returns></returns>
        private object GetEntityID(KeyCriteria key, string entityName,
                                   Criteria criteria, string next)
        {
            // Metadata is looked up by the name passed in, which may differ from EntityName, while
            // the data source is always this service's.
            var entityType = MetadataHelper.Instance.GetEntityInfo(entityName);
            // The statement object runs the neighbour and top-ID lookups against DataSourceName;
            // the SQL it runs is defined outside this class.
            IAdjacentEntityService adjacentEntitySService =
                NamedSqlUtils.GetStrongTypedSqlStatement<IAdjacentEntityService>(DataSourceName);

            string whereInfo = null;
            // A null criteria is replaced so that criteria.Sorts can be enumerated below.
            if (criteria == null)
            {
                criteria = new Criteria();
            }
            if (criteria.Filter != null)
            {
                // The filter becomes GSQL text for this entity; the line below prefixes it with "
                // and " so it can be appended to an existing where clause, and leaves it empty
                // when there is no filter.
                whereInfo = criteria.Filter.ToCondition().ToGSQLString(entityType);
            }
            //先构建过滤条件
            string filterString = string.IsNullOrEmpty(whereInfo) ? "" : " and " + whereInfo;


            //先查询获得本行数据
            string tableName = "";
            string columnName = "";
            IPersistentPropertyInfo keyProperty;
            if (entityType is IPersistentEntityInfo)
            {
                // For a persistent entity the query runs on its table and orders by the key's
                // column. If the key property is not persistent, columnName stays empty.
                tableName = (entityType as IPersistentEntityInfo).Table.DbTableName;
                keyProperty = entityType[entityType.EntityKey.PropertyName] as IPersistentPropertyInfo;
                if (keyProperty != null)
                    columnName = keyProperty.ColumnName;
            }
            // This is a plain if, not else-if, so an entity that is also a query entity has
            // tableName and columnName overwritten here.
            if (entityType is IQueryEntityInfo)
            {
                var supplement = new SqlSupplement();
                // The filter text is pushed into the query entity's own where clause as a suffix.
                supplement.Where.StrSufix = new System.Text.StringBuilder(filterString);
                var builder = new GSqlBuilder(entityType as IQueryEntityInfo, ":", "");
                // The order-by list is replaced with an empty one, so the derived table below has
                // no ORDER BY of its own.
                builder.SelectBuilder.LocalSql.OrderBy = new List<string>();
                // The query entity's GSQL, wrapped in parentheses, stands in as the table name.
                tableName = "(" + builder.ToGsql(supplement) + ")";

                var queryKeyProperty = entityType[entityType.EntityKey.PropertyName] as IQueryPropertyInfo;
                if (queryKeyProperty != null)
                    columnName = queryKeyProperty.ColumnName;
                // The filter is already inside the derived table, so it is cleared to avoid
                // applying it a second time.
                filterString = null;
            }

            //附加排序
            var orderBuilder = new System.Text.StringBuilder();
            bool hasPrecedingSort = false;
            // Each sort adds one column, separated by commas. For example, sorts on Name ascending
            // and Date descending give "NAME_COL,DATE_COL desc ".
            foreach (var sort in criteria.Sorts)
            {
                if (hasPrecedingSort)
                {
                    orderBuilder.Append(",");
                }
                hasPrecedingSort = true;
                IPropertyInfo property = entityType[sort.PropertyName];
                if (property is IQueryPropertyInfo)
                {
                    var queryPropertyInfo = property as IQueryPropertyInfo;
                    orderBuilder.Append(queryPropertyInfo.ColumnName);
                    if (queryPropertyInfo.IsMultilingual)
                    {
                        // A multilingual query column gets the current culture key as a suffix, so
                        // column TITLE with culture key X becomes TITLE_X.
                        orderBuilder.Append("_" + SystemInfo.Instance.CurrentCultureKey);
                    }
                }
                else if (property is IPersistentPropertyInfo)
                {
                    var persistentPropertyInfo = property as IPersistentPropertyInfo;
                    if (persistentPropertyInfo.IsMultilingual)
                    {
                        string cultureKey = SystemInfo.Instance.CurrentCultureKey;
                        // For a multilingual persistent property, the first token of the data
                        // field expression compiled for the current culture is used as the sort
                        // expression.
                        var dataFieldExpressionTokens = ((IPropertyExpression)property).CompileDataFieldExpression(cultureKey);
                        orderBuilder.Append(dataFieldExpressionTokens[0]);
                    }
                    else
                    {
                        orderBuilder.Append(persistentPropertyInfo.ColumnName);
                    }
                }
                else if (property is ILinkPropertyInfo)
                {
                    // A link property sorts by the column of its relation.
                    orderBuilder.Append((property as ILinkPropertyInfo).Relation.ColumnName);
                }
                else
                {
                    logger.WriteTraceLog(LogLevel.Debug, "属性" + property.Name + "没有对应的列名");
                    // Any other kind of property has no column to sort by, so the lookup stops
                    // with an error.
                    throw new VALRELIOServiceException("000017$PROPERTY_NOT_FOUND_COLUMNNAME",property.Name);
                }
                if (sort.IsDesc)
                {
                    // Only descending sorts add a keyword; ascending ones append nothing.
                    orderBuilder.Append(" desc ");
                }
            }
            // With no sorts, the order falls back to the key column, and without a key column
            // there is nothing to order by.
            if (orderBuilder.Length == 0)
            {
                if (string.IsNullOrEmpty(columnName))
                {
                    logger.WriteTraceLog(LogLevel.Debug, "没有找到获取临近实体的排序信息,且实体没有定义主键，无法排序");
                    throw new VALRELIOServiceException("000020$NOT_FOUND_SORT_INFO");
                }
                orderBuilder.Append(columnName);
                logger.WriteTraceLog(LogLevel.Debug, " 没有找到获取临近实体的排序信息,使用主键默认排序");
            }

            // Only ">" selects ascending order and "min"; "<" or any other string selects
            // descending order and "max".
            var nextOrderBy = "desc";
            var topOrderBy = "max";
            if (next == ">")
            {
                nextOrderBy = "asc";
                topOrderBy = "min";
            }

            //查询下一实体ID
            if (key == null)
            {
                // Even when sorts were given, the top-ID lookup still needs the key column, so an
                // entity without one fails here.
                if (string.IsNullOrEmpty(columnName))
                {
                    logger.WriteTraceLog(LogLevel.Debug, " 没有找到获取临近实体的排序信息,且实体没有定义主键，无法排序");
                    throw new VALRELIOServiceException("000020$NOT_FOUND_SORT_INFO");
                }
                // Returns the first or last key value under the given order and filter; how
                // min/max is applied is left to the named statement.
                return adjacentEntitySService.GetTopEntityID(tableName, columnName, orderBuilder.ToString(), filterString,
                                                             topOrderBy);
            }

            // The key value is turned into a GSQL literal so it can be embedded in the SQL text.
            var specialKeyValue = Condition.ConvertToGSqlLiteral(key.Key);
            // Passes the comparison direction and the matching sort direction, so that "<" with
            // "desc" finds the closest row before the key.
            return adjacentEntitySService.GetEntityID(tableName, columnName, specialKeyValue, orderBuilder.ToString(),
                                                    filterString, next, nextOrderBy);
        }

        /// <summary>
        /// 获取相邻的实体
        /// </summary>
        /// <param name="key">主键</param>
        /// <param name="typename"> </param>
        /// <param name="criteria"></param>
        /// <param name="next">是取后一个还是前一个</param>
        /// <returns></returns>
        private TEntity GetEntity(KeyCriteria key, string typename,
                                   Criteria criteria, string next)
        {
            var entityKeyValue = GetEntityID(key, typename, criteria, next);
            // No neighbour, or no row at all, gives default(TEntity), which is null for reference
            // types.
            if (entityKeyValue == null)
            {
                return default(TEntity);
            }
            // The database value is converted to TKey with Convert.ChangeType (for example a
            // decimal 5 becomes int 5 when TKey is int) and then to KeyCriteria<TKey>. Loading
            // goes through ServiceInstance's generic GetEntity, and the cast throws if
            // ServiceInstance does not implement that interface.
            return ((IBaseEntityService<TKey, TEntity>)ServiceInstance).GetEntity((KeyCriteria<TKey>)(TKey)Convert.ChangeType(entityKeyValue, typeof(TKey)));
        }

        #endregion
    }
}
