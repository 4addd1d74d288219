/*
 * Loads event subscriptions when the runtime starts and again on refresh. Both paths read the
 * subscriberConfig section of the system configuration and hand it to the EventConfig singleton.
 */
using System;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Config.Runtime;


namespace VALRELIO.Runtime.Biz.Event
{
    /// <summary>
    /// 事件监听器，监听应用在开启和刷新操作
    /// </summary>
    public class EventStartupListener : AbstractRuntimeListener
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<EventStartupListener>();

        private String SUBSCRIBER_CONFIG = "subscriberConfig";

        public override void OnStart(RuntimeEventArgs e)
        {
            logger.WriteSystemLog(LogLevel.Info, "加载事件配置: OnStart");
            InitConfig(e.SysConfig);
        }

        /// <summary>
        /// A null configuration raises the 000025 configuration error. A missing subscriberConfig
        /// section only logs a warning and leaves the current subscriptions as they are.
        /// </summary>
        private void InitConfig(VALRELIOConfiguration config)
        {
            if (config == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "传入配置对象参数为null");
                throw new VALRELIOConfigurationException("000025$CONFIG_IS_NULL");
            }
            if (!config.IsExistSection(SUBSCRIBER_CONFIG))
            {
                logger.WriteTraceLog(LogLevel.Warn,
                    string.Format("配置文件中未找到系统配置组:{0}。不进行任何配置操作。", SUBSCRIBER_CONFIG));
                return;
            }
            // The section is fetched by its type; the name above serves only for the existence
            // check.
            EventConfigSection ec = config.GetSection<EventConfigSection>();

            EventConfig.INSTANCE.InitEvent(ec);
        }


        public override void OnRefresh(RuntimeEventArgs e)
        {
            logger.WriteSystemLog(LogLevel.Info, "重新加载事件配置: OnRefresh");
            InitConfig(e.SysConfig);
        }
    }
}
