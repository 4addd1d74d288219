using VALRELIO.Runtime.Metadata.Common;

namespace VALRELIO.Runtime.Biz.Service.Sort
{
    /// <summary>
    /// 可排序服务接口
    /// </summary>
    public interface ISortService : IBaseEntityService
    {
        /// <summary>
        /// 移动排序号
        /// </summary>
        /// <param name="id">记录</param>
        /// <param name="targetId">目标记录</param>
        /// <returns>影响的记录数</returns>
        [Transaction(TransactionType.Required)]
        int Move(object id, object targetId);
    }
}
