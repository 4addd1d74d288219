/*
 * Entity query contracts: a non-generic one joining query and strongly typed services, and a
 * generic one keyed by TKey.
 */
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 查询实体的服务。
    /// </summary>
    public interface IQueryEntityService : IQueryService, IStronglyTypedService
    {
    }

    public interface IQueryEntityService<TKey, TEntity> : IQueryEntityService, IQueryService<TKey, TEntity>
        where TEntity : IEntity
    {
    }
}
