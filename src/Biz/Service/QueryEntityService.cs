using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 实体查询服务
    /// </summary>
    /// <typeparam name="TKey">主键类型</typeparam>
    /// <typeparam name="TEntity">实体类型</typeparam>
    internal class QueryEntityService<TKey, TEntity> : QueryService<TKey, TEntity>, IQueryEntityService<TKey, TEntity>
        where TEntity : IEntity
    {
        /// <summary>
        /// 使用实体类型名初始化构造器
        /// </summary>
        /// <param name="entityName">类型名称</param>
        public QueryEntityService(string entityName) : base(entityName) { }
    }
}
