/*
 * Keeps one ServiceConfig per service name, created on first request with a data source chosen
 * from the configured name patterns. InitServiceConfig must run first: it stores the section that
 * GetDataSource reads, clears cached configs so they are rebuilt from the new section, and inserts
 * the platform class loader at position 0 of the loader chain.
 */
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core.Loaders;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VALRELIO.Runtime.Biz.Service
{
    public class ServiceConfigFactory
    {
        private const string GROUP_RPC = "rpc";
        private const string GROUP_IS_REMOTE_CALL = "isRemoteCall";
        private const string GROUP_DATASOURCE = "dataSource";

        private const string GROUP_INTERCEPTOR = "interceptor";

		private const string GROUP_PLUGIN = "plugin";

        private const string GROUP_MANAGEDCONTEXT = "managedContext";
        private const string GROUP_SERVICE_DOMAIN = "serviceDomain";

        private const string ITEM_SESSIONCONVERTER = "sessionToManagedConverter";
        private const string ITEM_REMOTING_TYPE = "type";
        private const string ITEM_REMOTING_SERVICENAME = "serviceName";
        private const string ITEM_REMOTING_PORT = "port";

        private const string ITEM_RPC_TYPE = "type";
        private const string ITEM_RPC_HOST = "host";
        private const string ITEM_RPC_PORT = "port";
        
        private const string GROUP_DLLPATH = "dllPath";
        private const string ITEM_DLLPATH = "path";
        
        private static ServiceConfigSection _serviceSection;

        public static void InitServiceConfig(ServiceConfigSection serviceSection)
        {
            _serviceSection = serviceSection;
            //先清空配置表
            serviceConfigMap.Clear();
            BusinessClassLoader.InsertLoader(0, new PlatformBusinessClassLoader());
            logger.WriteSystemLog(LogLevel.Info, "完成初始化服务配置");
        }

        static ConcurrentDictionary<string, ServiceConfig> serviceConfigMap = new ConcurrentDictionary<string, ServiceConfig>();
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<ServiceConfigFactory>();

        /// <summary>
        /// Double-checked creation: the lock lets only one thread build a config for a name, and
        /// later calls return the same cached instance.
        /// </summary>
        internal static ServiceConfig GetServiceConfig(string serviceName)
        {
            ServiceConfig config = null;
            // The first read is outside the lock, which a ConcurrentDictionary allows while another
            // thread adds.
            if (!serviceConfigMap.TryGetValue(serviceName, out config))
            {
                lock(serviceConfigMap)
                {
                    //双重检查
                    if (!serviceConfigMap.TryGetValue(serviceName, out config))
                    {
                        config = new ServiceConfig();
                        //准备数据源
                        config.DataSource = GetDataSource(serviceName);
                        serviceConfigMap.TryAdd(serviceName, config);
                    }
                }
            }
            return config;
        }


        /// <summary>
        /// 进行通配符匹配
        /// </summary>
        /// <param name="pattern">*表示任意个字符，?表示任意一个字符</param>
        /// <returns></returns>
        private static bool IsMatch(string serviceName, string pattern)
        {
            // The whole name: '*' any number of characters, '?' exactly one.
            pattern = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            // For pattern "Sales.*", Regex.Escape gives "Sales\.\*" and the replacements turn it
            // into "^Sales\..*$", which matches "Sales.Order" but not "MySales.Order"; matching is
            // case-sensitive.
            return Regex.IsMatch(serviceName, pattern) ;
        }

        private static string GetDataSource(string serviceName)
        {
            var dataSources = _serviceSection.ServiceDataSources;
			if (dataSources == null)
			{
				return "default" ;
			}
			// Patterns are tried in configured order and the first match wins; with no list or no
			// match the name gets "default".
			foreach (var r in dataSources)
			{
                if (IsMatch(serviceName, r.Pattern))
				{
					return r.DataSourceName; 
				}
			}
            return "default" ;
        }
    }
}
