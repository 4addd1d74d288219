/*
 * Marker interfaces that layer the service hierarchy: strongly typed services, business services,
 * and entity services that also implement IEntityServiceConfig, plus a generic form over key and
 * entity types.
 */
using VALRELIO.Runtime.Biz.Service;

namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// 以接口类型取得的服务。
    /// </summary>
    public interface IStronglyTypedService : IService
    {
    }

    /// <summary>
    /// 业务服务。
    /// </summary>
    public interface IBusinessService : IStronglyTypedService
    {
    }

    /// <summary>
    /// 实体服务：实体名和数据源名。
    /// </summary>
    public interface IGTPEntityService : IStronglyTypedService, IEntityServiceConfig
    {
    }

    public interface IGTPEntityService<TKey, TEntity> : IGTPEntityService
    {
    }
}
