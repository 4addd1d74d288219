/*
 * Event data passed to every listener hook; it carries the system configuration the listener
 * manager was built with.
 */
using System;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行期事件参数：系统配置。
    /// </summary>
    public class RuntimeEventArgs : EventArgs
    {
        public RuntimeEventArgs(VALRELIOConfiguration sysConfig)
        {
            SysConfig = sysConfig;
        }

        public VALRELIOConfiguration SysConfig { get; private set; }
    }
}
