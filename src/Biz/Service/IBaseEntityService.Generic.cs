using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Common;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 表示支持“下一笔”、“上一笔”操作的基础强类型实体服务接口
    /// </summary>
    /// <typeparam name="TKey">表示该实体服务接口操作的主键类型</typeparam>
    /// <typeparam name="TEntity">实体类型</typeparam>
    public interface IBaseEntityService<TKey, TEntity>
        : IQueryService<TKey, TEntity>, IGTPEntityService<TKey, TEntity>
        where TEntity : IEntity
    {
        /// <summary>
        /// 插入实体
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>实体主键的类型</returns>
        [Transaction(TransactionType.Required)]
        [Operation("InsertEntity")]
        TKey InsertEntity(TEntity entity);

        /// <summary>
        /// 修改实体
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>影响的实体数</returns>
        [Transaction(TransactionType.Required)]
        [Operation("UpdateEntity")]
        int UpdateEntity(TEntity entity);

        /// <summary>
        /// 删除实体
        /// </summary>
        /// <param name="key">实体的键</param>
        /// <returns>影响的实体数</returns>
        [Transaction(TransactionType.Required)]
        [Operation("DeleteEntity")]
        int DeleteEntity(KeyCriteria<TKey> key);

        /// <summary>
        /// 批量修改对象
        /// </summary>
        [Transaction(TransactionType.Required)]
        [Operation("SaveChanges")]
        int SaveChanges(TEntity entity);

        /// <summary>
        /// 获取“上一笔”的实体主键
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <param name="criteria">查询条件</param>
        /// <returns>“上一笔”的主键</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetPreviousID")]
        object GetPreviousID(KeyCriteria<TKey> key, string metadataName, Criteria criteria);

        /// <summary>
        /// 获取“下一笔”的实体主键
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <param name="criteria">查询条件</param>
        /// <returns>“下一笔”的主键</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetNextID")]
        object GetNextID(KeyCriteria<TKey> key, string metadataName, Criteria criteria);

        /// <summary>
        /// 获取“上一笔”的实体
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <param name="criteria">查询条件</param>
        /// <returns>“上一笔”的实体</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetPreviousEntity")]
        TEntity GetPreviousEntity(KeyCriteria<TKey> key, string metadataName, Criteria criteria);

        /// <summary>
        /// 获取“下一笔”的实体
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <param name="criteria">查询条件</param>
        /// <returns>“下一笔”的实体</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetNextEntity")]
        TEntity GetNextEntity(KeyCriteria<TKey> key, string metadataName, Criteria criteria);
        
        /// <summary>
        /// 根据条件查询最后一个实例
        /// </summary>
        /// <param name="metadataName">元数据名</param>
        /// <param name="criteria">条件</param>
        /// <returns>如果不存在，返回空。</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetLastEntity")]
        TEntity GetLastEntity(string metadataName, Criteria criteria);
        
        /// <summary>
        /// 根据条件查询首个实例
        /// </summary>
        /// <param name="metadataName">类型名</param>
        /// <param name="criteria">条件</param>
        /// <returns>如果不存在，返回空。</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetFirstEntity")]
        TEntity GetFirstEntity(string metadataName, Criteria criteria);
    }
}
