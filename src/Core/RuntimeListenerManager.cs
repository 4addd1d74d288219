/*
 * Drives the listener lifecycle for one configuration. Listeners are created in the constructor,
 * then Start, Refresh and Stop notify them all with the same event arguments.
 */
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.EntityService.Logging;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 按配置文件列出的顺序创建运行期监听器，并在启动、刷新和停止时通知它们。
    /// </summary>
    public class RuntimeListenerManager
    {
        private readonly RuntimeEventArgs _args;
        private readonly IList<AbstractRuntimeListener> _listeners;

        public RuntimeListenerManager(VALRELIOConfiguration config)
        {
            _args = new RuntimeEventArgs(config);
            // Creation happens up front, before any listener starts. An unknown type name throws
            // TypeLoadException, and a type that is not a listener fails the cast.
            _listeners = config.Listeners
                .Select(name => (AbstractRuntimeListener)System.Activator.CreateInstance(RuntimeResolver.ResolveRuntimeType(name, true)))
                .ToList();
        }

        /// <summary>
        /// 设为当前配置，按顺序启动各监听器。
        /// </summary>
        public void Start()
        {
            // Set before logging is initialized and before listeners start, so both can read the
            // current configuration.
            VALRELIOConfigurationManager.VALRELIOConfiguration = _args.SysConfig;
            LoggingInitializaer.Initialize();
            foreach (var listener in _listeners)
            {
                listener.OnStart(_args);
            }
        }

        public void Refresh()
        {
            foreach (var listener in _listeners)
            {
                listener.OnRefresh(_args);
            }
        }

        /// <summary>
        /// 按启动的相反顺序停止各监听器。
        /// </summary>
        public void Stop()
        {
            // The field is typed IList, so this calls LINQ's Reverse, which yields a reversed
            // sequence and leaves the list's order untouched. For example, listeners started A, B,
            // C stop in the order C, B, A.
            foreach (var listener in _listeners.Reverse())
            {
                listener.OnStop(_args);
            }
        }
    }
}
