using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Common;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 自定义sql实体服务接口
    /// </summary>
    /// <typeparam name="TEntity">实体类型</typeparam>
    public interface INamedSqlEntityService<TEntity> : IService, IEntityServiceConfig
        where TEntity : IEntity
    {
        /// <summary>
        /// 执行自定义的结果为多实体结果的sql
        /// </summary>
        /// <param name="sqlId">自定义sql的标识</param>
        /// <param name="parameters">参数</param>
        /// <returns>多实体结果</returns>
        TEntity InvokeNamedSql(string sqlId, NamedSqlParameters parameters);
    }
}
