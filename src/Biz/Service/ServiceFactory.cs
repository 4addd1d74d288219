/*
 * Static entry point that resolves a service by strongly typed interface, by type or by metadata
 * name. Typed requests read the BusinessAttribute on the interface to get a metadata name; name
 * requests fetch the cached ServiceConfig for that name and hand both to the local factory, which
 * builds a new proxy on each call.
 */
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.Biz.Query;
using Spring.Aop.Framework;
using System;
using System.Runtime.Remoting;
using Spring.Aop;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Biz.Service.Local;
using AopAlliance.Aop;

namespace VALRELIO.Runtime.Biz.Service
{
	public static class ServiceFactory
	{
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(ServiceFactory));
		
		private static IServiceFactory localFactory = new LocalServiceFactory();
        
        public static readonly Criteria Null = new Criteria();
        
		/// <summary>
		/// The config is not consulted; every request goes to the single local factory.
		/// </summary>
		private static IServiceFactory GetFactory(ServiceConfig config)
		{
            return localFactory;
		}

		/// <summary>
        /// 根据给定的影子类型，获取给定的对象类型的运行时服务接口实例
        /// </summary>
        /// <typeparam name="T">影子类型</typeparam>
        /// <returns>给定影子类型对应的接口实例</returns>
        public static T GetService<T>() where T : IStronglyTypedService
        {
            return (T)GetService(typeof(T));
        }

        /// <summary>
        /// 根据给定对象名称，获取给定对象类型的服务接口实例
        /// </summary>
        /// <param name="metadataName">对象名称</param>
        /// <returns></returns>
        public static IService GetService(string metadataName)
        {
            // Requesting a service also creates and caches its config on first use, which needs
            // ServiceConfigFactory.InitServiceConfig to have run.
            ServiceConfig config = ServiceConfigFactory.GetServiceConfig(metadataName);
            return GetFactory(config).GetService(metadataName, config);
        }
        
        /// <summary>
        /// 获取服务的数据源名称
        /// </summary>
        /// <param name="metadataName"></param>
        /// <returns></returns>
        public static string GetServiceDataSourceName(string metadataName)
        {
            // Also creates and caches the config when the name has not been seen, so asking for
            // the data source has the same side effect as getting the service.
            ServiceConfig config = ServiceConfigFactory.GetServiceConfig(metadataName) ;
            if (config != null)
            {
                return config.DataSource ;
            }
            return null;
        }
		
        
        /// <summary>
        /// 根据给定查询元数据名称，获取查询服务实例
        /// </summary>
        /// <param name="queryMetadataName">查询元数据名称</param>
        /// <returns></returns>
        public static IQueryEntityService GetQueryService(string queryMetadataName)
        {
            // The cast throws InvalidCastException if the name resolves to a service that is not
            // an IQueryEntityService.
            return (IQueryEntityService)GetService(queryMetadataName) ;
        }

		

        /// <summary>
        /// 获取给定强类型类型的强类型服务实例
        /// </summary>
        /// <param name="serviceInterfaceType">业务服务接口类型</param>
        /// <returns></returns>
        public static IService GetService(Type serviceInterfaceType)
        {
            // Interfaces pass, and so do types assignable to IEntity even when they are classes;
            // any other class, for example a service implementation type, is rejected.
            if (!typeof(IEntity).IsAssignableFrom(serviceInterfaceType)
                && !serviceInterfaceType.IsInterface)
            {
                throw new VALRELIOServiceException("000019$SERVICE_TYPE_MUST_INTERFACE", serviceInterfaceType.FullName);
            }

            // The attribute's metadata name is the key for the rest of the lookup; a type without
            // it cannot be resolved.
            BusinessAttribute attrib = Attribute.GetCustomAttribute(serviceInterfaceType, typeof(BusinessAttribute)) as BusinessAttribute;
            if (attrib == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "服务接口未发现") ;
                throw new VALRELIOServiceException("000005$MISSING_METADATA_ATTRIBUTE", serviceInterfaceType.FullName);
            }
            return GetService(attrib.MetadataName);
        }
        
        public static IGenericServiceInvoker GetServiceInvoker(string metadataName)
        {
            // Calls on the returned proxy go to a GenericServiceInvokerInterceptor created for the
            // metadata name; no service is looked up in this method.
            return (IGenericServiceInvoker)ProxyFactory.GetProxy(
                    typeof(IGenericServiceInvoker), new GenericServiceInvokerInterceptor(metadataName)) ;
        }
        
        /// <summary>
        /// 获取服务的运行时类型
        /// </summary>
        /// <param name="metadataName"></param>
        /// <returns></returns>
        public static Type GetServiceRuntimeType(string metadataName)
        {
            // Returns whatever interface type the loader chain maps to the name, without building
            // a service or config.
            return BusinessClassLoader.GetServiceInterfaceType(metadataName) ;
        }
    }
}
