/*
 * Moves a sort-ordered record to another record's position. The untyped ISortService.Move casts
 * its object ids and forwards to the typed implementation, which publishes BeforeMove and
 * AfterMove events around the protected virtual Move. That Move finds the table through entity
 * metadata, reads both order numbers, shifts the rows between them, and then gives the moved
 * record the target's number. The obsolete single-parameter subclass fixes the key type to long.
 */
using VALRELIO.Runtime.Biz.Event.Engine;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.NamedSql;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VALRELIO.Runtime.Biz.Service.Sort
{
    /// <summary>
    /// 排序
    /// </summary>
    public class SortService<TKey, TEntity> : BaseEntityService<TKey, TEntity>, ISortService, ISortService<TKey, TEntity> where TEntity : SortEntity
    {
        /// <summary>
        /// 构造排序服务
        /// </summary>
        /// <param name="entityName"></param>
        public SortService(string entityName)
            : base(entityName)
        {
        }

        #region Move

        int ISortService.Move(object id, object targetId)
        {
            // Unboxing needs the exact key type, so a boxed int passed where TKey is long throws
            // InvalidCastException.
            return ((ISortService<TKey, TEntity>)this).Move((TKey)id, (TKey)targetId);
        }

        int ISortService<TKey, TEntity>.Move(TKey id, TKey targetId)
        {
            IDictionary<string, object> args = new Dictionary<string, object>();
            args.Add("id", id);
            args.Add("targetId", targetId);

            Publish("BeforeMove", "Move", EventType.Before, args);
            // This binds to the protected virtual Move, not back to this explicit method, so
            // overrides still run between both events; if it throws, AfterMove is not published.
            int result = Move(id, targetId);
            Publish("AfterMove", "Move", EventType.After, args);

            return result;
        }
        /// <summary>
        /// 将一条记录移动到指定的ID位置(只更新对应的la_order字段值，不更新其他数据)
        /// </summary>
        /// <param name="id">数据记录ID</param>
        /// <param name="targetId">目标数据记录位移的id</param>
        /// <returns>影响的行数</returns>
        protected virtual int Move(TKey id, TKey targetId)
        {
            ISortDataService<TKey> service = NamedSqlUtils.GetStrongTypedSqlStatement<ISortDataService<TKey>>(DataSourceName);
            IPersistentEntityInfo entityInfo = MetadataHelper.GetEngine().TryGetObject<IPersistentEntityInfo>(EntityName);
            string tableName = entityInfo.Table.DbTableName;

            // Both order numbers are read before any update, because the shift below may change
            // them.
            int sourceOrderNo = service.GetOrderNo(tableName, id);
            int targetOrderNo = service.GetOrderNo(tableName, targetId);
            // Source 5 and target 2 take UpdateByUp; source 2 and target 5, or equal numbers, take
            // UpdateByDown.
            if (sourceOrderNo > targetOrderNo)
            {
                service.UpdateByUp(tableName, sourceOrderNo, targetOrderNo);
            }
            else
            {
                service.UpdateByDown(tableName, sourceOrderNo, targetOrderNo);
            }
            // The returned count comes only from this final update, not from the shifted rows.
            return service.UpdateOrderNo(tableName, id, targetOrderNo);
        }

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<SortService<TKey, TEntity>>();

        #endregion
    }

    /// <summary>
    /// 排序
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    [Obsolete("该类型已过时，可以使用SortService<TKey, TEntity>替换，或者用代码生成器重新生成新的服务接口")]
    public class SortService<TEntity> : SortService<long, TEntity>, ISortService<TEntity> where TEntity : SortEntity
    {
        /// <summary>
        /// sortService
        /// </summary>
        /// <param name="entityName"></param>
        public SortService(string entityName)
            : base(entityName)
        {
        }
    }
}
