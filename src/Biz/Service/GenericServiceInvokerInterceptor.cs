/*
 * Intercepts a generic invoke call for one service metadata name and dispatches it by reflection.
 * Argument 0 holds the method name and argument 1 the object array of call arguments. On every
 * call, the interface type is looked up again, the method is searched on it and then on its
 * inherited interfaces, and the service instance is taken from ServiceFactory.
 */
using System;
using System.Reflection;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Biz.Query;

namespace VALRELIO.Runtime.Biz.Service
{
	internal class GenericServiceInvokerInterceptor : AopAlliance.Intercept.IMethodInterceptor
	{	
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<GenericServiceInvokerInterceptor>();

		private string _metadataName;

		public GenericServiceInvokerInterceptor(string metadataName)
		{
			_metadataName = metadataName;
		}

		public object Invoke(AopAlliance.Intercept.IMethodInvocation invocation)
		{
			Type realType = BusinessClassLoader.GetServiceInterfaceType(_metadataName);
			if (realType == null)
			{
				logger.WriteTraceLog(LogLevel.Error, "未找到服务元数据" + _metadataName + "对应的运行期类型");
				throw new VALRELIOServiceException("000006$NOT_FOUND_SERVICE_INTERFACE_RUNTIME_CLASS", new object[] { _metadataName });
			}

			//服务方法名
			object[] args = invocation.Arguments;
			string methodName = (string)args[0];
			MethodInfo realMethod = realType.GetMethod(methodName);
			if (realMethod == null)
			{
				// The first inherited interface that declares the name wins.
				foreach (var baseType in realType.GetInterfaces())
				{
					realMethod = baseType.GetMethod(methodName);
					if (realMethod != null) break;
				}
				if (realMethod == null)
				{
					logger.WriteTraceLog(LogLevel.Error, " 未找到"+_metadataName+"服务的实现类中，名为" + methodName + "，或别名为" + methodName + "的方法");
					throw new VALRELIOServiceException("000010$NOT_FOUND_SERVICE_METHOD", new object[] { _metadataName, methodName, methodName });
				}
				
			}

			var service = ServiceFactory.GetService(_metadataName);

			// Cloned so that the KeyCriteria conversion below leaves the caller's array unchanged.
			object[] parameters = (object[])((ICloneable)args[1]).Clone();

			ParameterInfo[] methodParameters = realMethod.GetParameters();
			// Parameters match by position. For example, if parameter 1 is a KeyCriteria,
			// arguments[1] is wrapped with KeyCriteria.FromValue, and every other argument passes
			// through as is.
			for (int i = 0; i < methodParameters.Length; i++)
			{
				ParameterInfo p = methodParameters[i];
				if (typeof(KeyCriteria).IsAssignableFrom(p.ParameterType))
				{
					parameters[i] = KeyCriteria.FromValue(parameters[i]);
				}
			}

			try
			{
				return realMethod.Invoke(service, parameters);
			}
			catch (Exception exp)
			{
				// The caught exception goes through VALRELIOException.GetNativeException before it
				// is logged and rethrown.
				exp = VALRELIOException.GetNativeException(exp);

				logger.WriteExceptionLog(exp, "反射调用IGenericServiceInvoker.Invoke方法出错 ");
				throw exp;
			}
		}
	}
}
