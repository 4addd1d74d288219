/*
 * Sets up scripting and service configuration when the runtime starts, and clears script state
 * when it stops. OnStart hands the runtime's system configuration to InitConfig, which configures
 * the shared script engine first. It then checks for a null configuration, which throws. Only when
 * the internalService section exists does it load service configuration and then logging. A null
 * configuration therefore still leaves the script engine configured before the exception is
 * raised.
 */
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.EntityService.Logging;
using VALRELIO.Runtime.Biz.Scripts;
using VALRELIO.Runtime.Biz.Scripts.Wrappers;
using VALRELIO.Runtime.Scripts;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Scripts.Functions;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Biz.Service;

namespace VALRELIO.Runtime.Biz
{
    public class ServiceStartupListener : AbstractRuntimeListener
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<ServiceStartupListener>();

        /// <summary>
        /// 业务管理服务
        /// </summary>
        private string MODULE_SERVICE = "internalService";

        private void InitConfig(VALRELIOConfiguration config)
        {
            //初始化脚本引擎
            ScriptEngineManager scriptManager = ScriptEngineManager.Manager;
            scriptManager.Resolver = new ObjectExtendedPropertyResolver();
            // Values passed into scripts that are AbstractEntity instances reach the script as
            // EntityWrapper objects; every other value, including null, is passed through
            // unchanged.
            scriptManager.ParameterPrepareMethod = (value) =>
            {
                if (value is AbstractEntity)
                {
                    return EntityWrapper.Create((IEntity)value);
                }
                return value;
            };
            // The registration callback is assigned before InitScriptConfig runs on the next line.
            ScriptFunctionUtils.RegisterScriptFunctionDelegate = ScriptFunctionInitializer.RegisterScriptFunctionCallback;
            ScriptEngineManager.InitScriptConfig();

            //传入参数为空则抛出异常，
            if (null == config)
            {
                logger.WriteTraceLog(LogLevel.Information, "传入配置对象参数为null");
                throw new VALRELIOConfigurationException("000025$CONFIG_IS_NULL");
            }

            //如果系统配置模块不存在，则不进行相关的配置
            // Without the internalService section, service config and logging initialisation are
            // both skipped; this is not an error.
            if (!config.IsExistSection(MODULE_SERVICE))
            {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("配置文件中未找到系统配置组:{0}。不进行任何配置操作。", MODULE_SERVICE));
                return;
            }

            //加载服务配置信息
            // Service config is loaded before logging is initialised.
            ServiceConfigFactory.InitServiceConfig(config.GetSection<ServiceConfigSection>());
            //初始化日志相关的配置
            LoggingInitializaer.Initialize();
        }

        public override void OnStart(Core.RuntimeEventArgs e)
        {
            // InitConfig can throw on a null configuration, and then ExportWCFService is not
            // reached.
            InitConfig(e.SysConfig);

            ExportWCFService(e.SysConfig);
        }

        private void ExportWCFService(VALRELIOConfiguration config)
        {
        }

        public override void OnStop(Core.RuntimeEventArgs e)
        {
            // Both the shared script engine manager and the script function info registry are
            // emptied, reversing the setup done in InitConfig.
            ScriptEngineManager.Manager.Clear();
            ScriptFunctionInfoUtils.Clear();
        }
    }
}
