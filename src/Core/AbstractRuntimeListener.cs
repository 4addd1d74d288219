/*
 * Base for lifecycle listeners. Each hook is an empty virtual method, so a listener overrides only
 * the events it needs.
 */
namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行期监听器：运行期启动、刷新和停止时得到通知。
    /// </summary>
    public abstract class AbstractRuntimeListener
    {
        public virtual void OnStart(RuntimeEventArgs e)
        {
        }

        public virtual void OnRefresh(RuntimeEventArgs e)
        {
        }

        public virtual void OnStop(RuntimeEventArgs e)
        {
        }
    }
}
