using VALRELIO.Runtime.Biz.Event.Engine;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Biz.Event
{
    /// <summary>
    /// 事件订阅者接口
    /// </summary>
    public interface IEventSubscriber
    {
        /// <summary>
        /// 事件是否异步调用
        /// </summary>
        bool IsAsyn { get; set; }

        /// <summary>
        /// 事件执行方法
        /// </summary>
        /// <param name="args">事件发布者传递过去的参数</param>
        void DoEvent(VALRELIOEventArgs args);
    }
}
