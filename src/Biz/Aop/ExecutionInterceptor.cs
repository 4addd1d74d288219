/*
 * Runs an intercepted method by reflection on the service object given at construction, instead of
 * proceeding down the invocation chain. When the method's declaring type implements IService, the
 * call is timed through one counter set that all instances share.
 */
using System.Linq.Expressions;
using AopAlliance.Aop;
using AopAlliance.Intercept;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Diagnostics;

namespace VALRELIO.Runtime.Biz.Aop
{
	public class ExecutionInterceptor : IMethodInterceptor
	{
		#region IMethodInterceptor成员

		private static MethodCallPerformanceCounters _counters = new MethodCallPerformanceCounters("Invoke#BizService");


		private object _service;

		public ExecutionInterceptor(object service)
		{
			_service = service;
		}

		public object Invoke(IMethodInvocation invocation)
		{
			var method = invocation.Method;
			var serviceType = method.DeclaringType;

            // The test uses the method's declaring type, not the runtime type of _service.
            if (typeof(IService).IsAssignableFrom(serviceType))
			{
				return _counters.InvokeAndModifyPerformanceCount(
					() => invocation.Method.Invoke(_service, (invocation.Arguments))
					);
			}
			else
			{
				return invocation.Method.Invoke(_service, (invocation.Arguments));
			}

			#endregion
		}

	}
}
