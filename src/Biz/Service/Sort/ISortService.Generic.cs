/*
 * Declares the sortable-entity service contract, adding one Move operation that takes an id and a
 * targetId under TransactionType.RequiredNew, plus a shortcut interface that fixes the key to
 * long.
 */
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Common;

namespace VALRELIO.Runtime.Biz.Service.Sort
{
    public interface ISortService<TKey, TEntity> : IBaseEntityService<TKey, TEntity>
        where TEntity : SortEntity
    {
        /// <summary>
        /// 移动操作
        /// </summary>
        [Transaction(TransactionType.RequiredNew)]
        int Move(TKey id, TKey targetId);
    }

    /// <summary>
    /// long 主键的可排序实体服务。
    /// </summary>
    public interface ISortService<TEntity> : ISortService<long, TEntity>
        where TEntity : SortEntity
    {
    }
}
