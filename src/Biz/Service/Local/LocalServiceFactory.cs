/*
 * Builds the runtime object behind a service name and wraps it in an AOP proxy whose interceptor
 * chain starts with shared default advices. GetService looks up the root metadata object, creates
 * the target according to its object type, sets its data source and passes its IService interfaces
 * to GetServiceProxy. Every proxy ends with an ExecutionInterceptor for its target, and the target
 * is given a reference back to its proxy.
 */
using AopAlliance.Aop;
using VALRELIO.Runtime.Biz.Aop;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using Spring.Aop.Framework;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VALRELIO.Runtime.Biz.Service.Local
{
	internal class LocalServiceFactory : IServiceFactory
	{
		
		/// <summary>
		/// 服务容器自定义提供的在事务之前执行的拦截器
		/// </summary>
        private static List<IAdviceFactory> _beforeTransactionAdvices = new List<IAdviceFactory>();
		/// <summary>
		/// Static and mutable: factories added here affect every proxy built afterwards, and each
		/// factory is asked for a new advice per service target.
		/// </summary>
		public static List<IAdviceFactory> BeforeTransactionAdvices
		{
		    get { return _beforeTransactionAdvices ; }
		}

		/// <summary>
		/// 服务容器自定义提供的在事务之后执行的拦截器
		/// </summary>
        private static List<IAdviceFactory> _afterTransactionAdvices = new List<IAdviceFactory>();
		public static List<IAdviceFactory> AfterTransactionAdvices
		{
		    get { return _afterTransactionAdvices ; }
		}
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<LocalServiceFactory>();
        //默认的拦截器
        private static List<IAdvice> _defaultAdvices 
            = new List<IAdvice>(){
                                    new ContextInterceptor(),//上下文拦截器(放在第一个)
									new ExceptionInterceptor(),
									new LogInterceptor(),
                                    new TransactionInterceptor()    //事务拦截器(放在最后)
										   };

        /// <summary>
        /// Runs once before first use. Each optional factory is found by asking RuntimeResolver for
        /// a type that passes the IAdviceFactory assignability check for the given name; if none is
        /// found, that step is skipped and the chain simply lacks that advice.
        /// </summary>
        static LocalServiceFactory()
        {
            //要实现一个契约，传统的方式是：使用类型继承或者方法签名中带有该类型的引用。
            //但如果类型不依赖于该契约程序集中的类型，而是在运行期动态注入该契约程序集呢？
			//不妨定义一组Aop拦截器契约：IAdviceFactory
			
            Type factoryInterfaceType = typeof(IAdviceFactory);
            
            
            //安全拦截器
			Type permissionAdviceFactoryType = RuntimeResolver.ResolveRuntimeType(
                "VALRELIO.Auth.Permission",
                RuntimeResolver.IsAssignableTo(RuntimeResolver.Predicate, factoryInterfaceType));
            if (permissionAdviceFactoryType != null)
            {
                // The resolved type needs a public parameterless constructor for
                // Activator.CreateInstance.
                IAdviceFactory adviceFactory = (IAdviceFactory) Activator.CreateInstance(permissionAdviceFactoryType);
                logger.WriteTraceLog(LogLevel.Info, "使用平台内置的有权限验证的服务拦截器工厂类:" + permissionAdviceFactoryType.FullName);
                _beforeTransactionAdvices.Add(adviceFactory);
                
            }
            
			
			//固化的业务操作日志拦截器（如果没有引用操作日志模块，则没有该拦截器）
			Type logInteceptorType = RuntimeResolver.ResolveRuntimeType(
				"VALRELIO.AppFrame.Common",
				RuntimeResolver.IsAssignableTo(RuntimeResolver.Predicate, factoryInterfaceType));
			if (logInteceptorType != null)
			{
				IAdviceFactory adviceFactory = (IAdviceFactory) Activator.CreateInstance(logInteceptorType);
                logger.WriteTraceLog(LogLevel.Info, "使用平台内置的业务日志的服务拦截器工厂类:" + logInteceptorType.FullName);
				_beforeTransactionAdvices.Add(adviceFactory);
			}
			
            
            // The index follows the list: with the four default advices as listed, the transaction
            // interceptor is at 3.
            for(int i=0; i<_defaultAdvices.Count; i++)
            {
                //快速计算出事务拦截器在拦截器链中的位置
                if(_defaultAdvices[i] is VALRELIO.Runtime.Biz.Aop.TransactionInterceptor)
                {
                   IndexOfTransactionInterceptor = i ;
                   break ;
                }
            }
        }
        //事务拦截器的索引位置，用于快速插入指定拦截器
        private static int IndexOfTransactionInterceptor ;
        
        private static IDictionary<string,IAdvice> _otherAdvices = new Dictionary<string, IAdvice>() ;
        
        /// <summary>
        /// Interfaces come from both the filtered IService list and every interface the target
        /// implements, so the proxy can be cast to any of them.
        /// </summary>
        private IService GetServiceProxy(IList<Type> serviceInterfaceTypes, object serviceTarget, ServiceConfig config)
		{
			ProxyFactory factory = new ProxyFactory();
			//添加接口，使表达式支持强类型调用
			for (int i=0; i< serviceInterfaceTypes.Count; i++)
			{
				factory.AddInterface(serviceInterfaceTypes[i]);
			}
			//添加服务目标对象的接口，使表达式支持接口调用
			Type[] intfs = serviceTarget.GetType().GetInterfaces();
			foreach(Type intf in intfs)
			{
				factory.AddInterface(intf);
			}
			//添加默认的拦截器
			IList<IAdvice> defaultAdvices = _defaultAdvices ;
            // These default advice objects are the same instances in every proxy, unlike the
            // factory advices created per target below.
            for (int i=0; i<defaultAdvices.Count; i++)
            {
                factory.AddAdvice(defaultAdvices[i]) ;
            }
			
			//添加平台默认提供的事务拦截器之后执行的拦截器
		    int tranIndex = IndexOfTransactionInterceptor ;
		    // After-advices are inserted first, while the transaction interceptor is still at
		    // tranIndex; inserting before-advices afterwards shifts both. Trace with defaults
		    // [C,E,L,T], after-factories A1, A2 and before-factories B1, B2: A1 gives
		    // [C,E,L,T,A1], A2 gives [C,E,L,T,A2,A1], then B1 and B2 at index 3 give
		    // [C,E,L,B2,B1,T,A2,A1]. Each list thus ends up in reverse order beside the
		    // transaction interceptor.
		    foreach (var afterAdvice in AfterTransactionAdvices)
		    {
				//插入到事务拦截器之后
		        factory.AddAdvice(tranIndex + 1, afterAdvice.CreateAdvice(serviceTarget)) ;
		    }
			
			//添加平台默认提供的事务拦截器之前的拦截器
		    foreach (var beforeAdvice in BeforeTransactionAdvices)
		    {
				//插入到事务拦截器之前
		        factory.AddAdvice(tranIndex, beforeAdvice.CreateAdvice(serviceTarget)) ;
		    }
            
            //该拦截器需要保证放在拦截器链的最后一个
            factory.AddAdvice(new ExecutionInterceptor(serviceTarget)) ;
			
			// The proxy is cast to IService, and the target must derive from VALRELIOService for
			// the next cast or it throws; the target then keeps its own proxy in ServiceInstance.
			IService proxy = (IService) factory.GetProxy();
			
			//为服务的目标实例设置代理
			((VALRELIOService) serviceTarget).ServiceInstance = proxy ;

            return proxy ;
        }


        IService IServiceFactory.GetService(string metadataName, ServiceConfig config)
        {
            object serviceTarget = null;
            
            //获取业务类实例
            IRootMetadataObject md = MetadataEngineFactory.Engine.GetObject(metadataName);
            // Facade and query-data services come from the business class loader; query entities
            // and named-SQL entities get a generic service built over the entity's runtime class.
            // Any other object type leaves the target null and ends in the exception below.
            switch (md.ObjectType)
            {
                case RootObjectType.BusinessFacadeService:
                case RootObjectType.BusinessQueryDataService:
                    Type serviceInterfaceType = BusinessClassLoader.GetServiceInterfaceType(metadataName);
                    serviceTarget = BusinessClassLoader.GetService(serviceInterfaceType);
                    break;
                case RootObjectType.QueryEntity:
                    IQueryEntityInfo queryEntity = md as IQueryEntityInfo;
                    if (queryEntity.IncludeAbstractedEntity)
                    {
                        logger.WriteTraceLog( LogLevel.Debug, m => m("查询实体【{0}】包含抽象实体，不能创建服务", metadataName)) ;
                        throw new VALRELIOServiceException("000021$QUERY_INCLUDE_ABSTRACT_ENTITY", queryEntity.FullName) ;
                    }
                    Type entityRuntimeClass = EntityFactory.GetRuntimeClass(metadataName);
                    Type srvkeyType = typeof(object);
                    logger.WriteTraceLog( LogLevel.Debug, m => m("获取查询实体服务: {0}" , metadataName)) ;
                    IEntityKeyInfo entityKey = queryEntity.EntityKey;
                    // The key type is the key property's basic runtime type, or object when the
                    // query entity has no key; a key property whose basic runtime type is int
                    // yields QueryEntityService<int, TEntity>.
                    if (entityKey != null)
                    {
                        srvkeyType = queryEntity[entityKey.PropertyName].DataType.BasicRuntimeType ;
                    }
                    Type srvClass = typeof(QueryEntityService<,>).MakeGenericType(srvkeyType, entityRuntimeClass) ;
                    serviceTarget = Activator.CreateInstance(srvClass, metadataName) ;
                    if (serviceTarget == null)
                    {
                        logger.WriteTraceLog(LogLevel.Error, m => m("未找到给定元数据对应的服务: {0}", metadataName)) ;
                        throw new VALRELIOServiceException("000002$NOT_FOUND_SERVICE", metadataName);
                    }
                    break;
                case RootObjectType.NamedSqlEntity:
                    serviceTarget = Activator.CreateInstance(typeof(NamedSqlEntityService<>).MakeGenericType(EntityFactory.GetRuntimeClass(metadataName)), metadataName);
                    break;
            }

            if (serviceTarget == null)
            {
                logger.WriteTraceLog(LogLevel.Error, "未找到服务元数据["+metadataName+"]对应的运行期类型");
                throw new VALRELIOServiceException("000006$NOT_FOUND_SERVICE_INTERFACE_RUNTIME_CLASS", metadataName);
            }

            #region 用于设置底层服务的实体数据源名称
            // Only targets implementing IEntityServiceConfig receive the data source from the
            // passed config.
            if (serviceTarget is IEntityServiceConfig)
            {
                ((IEntityServiceConfig)serviceTarget).DataSourceName = config.DataSource ;
            }
            #endregion

			//动态构造代理，添加拦截器，增强功能
			Type[] allIntfTypes = serviceTarget.GetType().GetInterfaces() ;
			List<Type> serviceIntfTypes = new List<Type>(capacity: allIntfTypes.Length) ;
			// Only interfaces assignable to IService are kept for the proxy's explicit interface
			// list.
			for (int j=0; j<allIntfTypes.Length; j++)
            {
				Type interfaceType = allIntfTypes[j] ;
				if (identitiferType.IsAssignableFrom(interfaceType))
				{
					serviceIntfTypes.Add(interfaceType) ;
				}
            }
            return GetServiceProxy(serviceIntfTypes, serviceTarget, config);
        }
		
		private static Type identitiferType = typeof(IService);
	}
}
