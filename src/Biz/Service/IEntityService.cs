using System.Collections;
using System.Collections.Generic;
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
    /// 分页结果
    /// </summary>
    public interface IPagedList
    {
        /// <summary>
        /// 总记录数
        /// </summary>
        int TotalCount { get; }
        
        /// <summary>
        /// 页总数
        /// </summary>
        int PageCount { get; }
        
        /// <summary>
        /// 当前页号
        /// </summary>
        int PageIndex { get; }
        
        /// <summary>
        /// 页大小
        /// </summary>
        int PageSize { get; }
        
        /// <summary>
        /// 是否为首页
        /// </summary>
        bool IsFirstPage { get; }
        
        /// <summary>
        /// 是否为尾页
        /// </summary>
        bool IsLastPage { get; }
        
        /// <summary>
        /// 实体列表
        /// </summary>
        IList Entities { get; }
        
        /// <summary>
        /// 是否大于最大记录数
        /// </summary>
        bool IsGreatThanMaxCount { get; }
    }

    /// <summary>
    /// 分页结果
    /// </summary>
    public interface IPagedList<TEntity>
    {
        /// <summary>
        /// 总记录数
        /// </summary>
        int TotalCount { get; }
        
        /// <summary>
        /// 页总数
        /// </summary>
        int PageCount { get; }
        
        /// <summary>
        /// 当前页号
        /// </summary>
        int PageIndex { get; }
        
        /// <summary>
        /// 页大小
        /// </summary>
        int PageSize { get; }
        
        /// <summary>
        /// 是否为首页
        /// </summary>
        bool IsFirstPage { get; }
        
        /// <summary>
        /// 是否为尾页
        /// </summary>
        bool IsLastPage { get; }
        
        /// <summary>
        /// 实体列表
        /// </summary>
        IList<TEntity> Entities { get; }
        
        /// <summary>
        /// 是否大于最大记录数
        /// </summary>
        bool IsGreatThanMaxCount { get; }
    }

    /// <summary>
    /// 表示只支持查询操作的服务接口
    /// </summary>
    public interface IQueryService : IService
    {
        /// <summary>
        /// 根据关键字查询实例
        /// </summary>
        /// <param name="criteria">关键字查询条件</param>
        /// <returns>检索到的实例</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetEntity")]
        IEntity GetEntity(KeyCriteria criteria);

        /// <summary>
        /// 根据关键字查询实例并包含lob字段
        /// </summary>
        /// <param name="key">关键字查询条件</param>
        /// <param name="lobs">包含lob字段列表</param>
        /// <returns>检索到的实例</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetEntityWithLob")]
        IEntity GetEntityWithLob(KeyCriteria key, string[] lobs);

        /// <summary>
        /// 根据指定的查询条件查询实例个数
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>符合条件的实例个数</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetEntityListCount")]
        int GetEntityListCount(Criteria criteria);

        /// <summary>
        /// 根据查询条件查询实例列表
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>符合条件的实例列表</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetEntityList")]
        IList GetEntityList(Criteria criteria);

        /// <summary>
        /// 根据给定条件获取分页实例集合
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <param name="pageSize">每页显示的记录数</param>
        /// <param name="pageIndex">当前页码(第一页从0编号)</param>
        /// <param name="needCount">是否需要统计实例个数</param>
        /// <returns>包含分页数据的对象信息</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetPagedEntityList")]
        IPagedList GetPagedEntityList(Criteria criteria, int pageSize, int pageIndex, bool needCount);

        /// <summary>
        /// 根据关键字查询实例
        /// </summary>
        /// <param name="criteria">关键字查询条件</param>
        /// <returns>如果数据存在返回true，否则返回false</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("ExistByKeyCriteria")]
        bool Exist(KeyCriteria criteria);

        /// <summary>
        /// 根据查询条件查询实例
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>如果数据存在返回true，否则返回false</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("ExistByCriteria")]
        bool ExistByCriteria(Criteria criteria);
    }

    /// <summary>
    /// 表示只支持查询操作的服务接口
    /// </summary>
    public interface IQueryService<TKey, TEntity> : IService where TEntity : IEntity
    {
        /// <summary>
        /// 根据关键字查询实例
        /// </summary>
        /// <param name="criteria">关键字查询条件</param>
        /// <returns>检索到的实例</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetEntity")]
        TEntity GetEntity(KeyCriteria<TKey> criteria);

        /// <summary>
        /// 根据关键字查询实例并包含lob字段
        /// </summary>
        /// <param name="key">关键字查询条件</param>
        /// <param name="lobs">lob字段列表</param>
        /// <returns>检索到的实例</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetEntityWithLob")]
        TEntity GetEntityWithLob(KeyCriteria<TKey> key, string[] lobs);

        /// <summary>
        /// 根据指定的查询条件查询实例个数
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>符合条件的实例个数</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetEntityListCount")]
        int GetEntityListCount(Criteria criteria);

        /// <summary>
        /// 根据查询条件查询实例列表
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>符合条件的实例列表</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetEntityList")]
        IList<TEntity> GetEntityList(Criteria criteria);

        /// <summary>
        /// 根据给定条件获取分页实例集合
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <param name="pageSize">每页显示的记录数</param>
        /// <param name="pageIndex">当前页码(第一页从0编号)</param>
        /// <param name="needCount">是否需要统计实例个数</param>
        /// <returns>包含分页数据的对象信息</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("GetPagedEntityList")]
        IPagedList<TEntity> GetPagedEntityList(Criteria criteria, int pageSize, int pageIndex, bool needCount);

        /// <summary>
        /// 根据关键字查询实例
        /// </summary>
        /// <param name="key">关键字查询条件</param>
        /// <returns>如果数据存在返回true，否则返回false</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("ExistByKeyCriteria")]
        bool Exist(KeyCriteria<TKey> key);

        /// <summary>
        /// 根据查询条件查询实例
        /// </summary>
        /// <param name="criteria">查询条件</param>
        /// <returns>如果数据存在返回true，否则返回false</returns>
        [Transaction(TransactionType.Supports)]
        [Operation("ExistByCriteria")]
        bool ExistByCriteria(Criteria criteria);
    }

    /// <summary>
    /// 服务接口契约
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// 获取元数据名称
        /// </summary>
        /// <returns>元数据名</returns>
        string GetMetadataName();
    }

    
    /// <summary>
    /// 服务配置项
    /// </summary>
    public interface IEntityServiceConfig
    {
        /// <summary>
        /// 服务实体名
        /// </summary>
        string EntityName { get; }

        /// <summary>
        /// 数据源名称
        /// </summary>
        string DataSourceName { get; set; }
    }
}
