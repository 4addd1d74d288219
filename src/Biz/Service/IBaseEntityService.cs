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
    /// 表示支持获取“下一笔”、“上一笔”的实体服务接口
    /// </summary>
    [Business("VALRELIO.Runtime.Metadata.BaseEntity", MetadataRuntimeType.Remote)]
    public interface IBaseEntityService : IQueryService, IGTPEntityService
    {
        /// <summary>
        /// 插入实体
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>实体主键</returns>
        [Transaction(TransactionType.Required)]
        [Operation("InsertEntity")]
        object InsertEntity(IEntity entity);

        /// <summary>
        /// 获取“下一笔”的实体
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <param name="criteria">查询条件</param>
        /// <returns>“下一笔”的实体</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetNextEntity")]
        IEntity GetNextEntity(KeyCriteria key, string metadataName, Criteria criteria);

        /// <summary>
        /// 获取“上一笔”的实体
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <param name="criteria">查询条件</param>
        /// <returns>“上一笔”的实体</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetPreviousEntity")]
        IEntity GetPreviousEntity(KeyCriteria key, string metadataName, Criteria criteria);

        /// <summary>
        /// 获取“下一笔”的实体主键
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <param name="criteria">查询条件</param>
        /// <returns>“下一笔”的主键</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetNextID")]
        object GetNextID(KeyCriteria key, string metadataName, Criteria criteria);

        /// <summary>
        /// 获取“上一笔”的实体主键
        /// </summary>
        /// <param name="key">实体的主键</param>
        /// <param name="criteria">查询条件</param>
        /// <returns>“上一笔”的主键</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetPreviousID")]
        object GetPreviousID(KeyCriteria key, string metadataName, Criteria criteria);

        /// <summary>
        /// 修改实体
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>影响的实体数</returns>
        [Transaction(TransactionType.Required)]
        [Operation("UpdateEntity")]
        int UpdateEntity(IEntity entity);

        /// <summary>
        /// 删除实体
        /// </summary>
        /// <param name="key">实体的键</param>
        /// <returns>影响的实体数</returns>
        [Transaction(TransactionType.Required)]
        [Operation("DeleteEntity")]
        int DeleteEntity(KeyCriteria key);

        /// <summary>
        /// 批量修改对象
        /// </summary>
        [Transaction(TransactionType.Required)]
        [Operation("SaveChanges")]
        int SaveChanges(IBaseEntity entity);
        
        /// <summary>
        /// 根据条件查询首个实例
        /// </summary>
        /// <param name="typename">元数据的名称</param>
        /// <param name="criteria">条件</param>
        /// <returns>查询到的首个实例。如果没有找到，则为空。</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetFirstEntity")]
        IEntity GetFirstEntity(string typename, Criteria criteria);
        
        /// <summary>
        /// 根据条件查询最后一个实例
        /// </summary>
        /// <param name="typename">元数据的名称</param>
        /// <param name="criteria">条件</param>
        /// <returns>查询到的最后一个实例。如果没有找到，则为空。</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetLastEntity")]
        IEntity GetLastEntity(string typename, Criteria criteria);
    }
}
