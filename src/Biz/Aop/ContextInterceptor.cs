/*
 * Wraps each intercepted method call in a PlatformContextScope built from the called method.
 */
using VALRELIO.Runtime.Biz.Scopes;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Biz.Service;

namespace VALRELIO.Runtime.Biz.Aop
{
    class ContextInterceptor : AopAlliance.Intercept.IMethodInterceptor
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<ContextInterceptor>();

        public object Invoke(AopAlliance.Intercept.IMethodInvocation invocation)
        {
            object retVal = null;
            // The using block disposes the scope even when Proceed throws, and that exception
            // still reaches the caller.
            using (PlatformContextScope scope = new PlatformContextScope(invocation.Method))
            {
                retVal = invocation.Proceed();
            }
            return retVal;
        }
    }
}
