using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.EntityService.Logging
{
    /// <summary>
    /// 按当前配置文件设置日志。
    /// </summary>
    public static class LoggingInitializaer
    {
        /// <summary>
        /// 日志写出不低于配置文件 logging 元素 level 的级别。
        /// </summary>
        public static void Initialize()
        {
            VALRELIOLogManager.Level = VALRELIOConfigurationManager.VALRELIOConfiguration.LogLevel;
        }
    }
}
