using AopAlliance.Aop;
using AopAlliance.Intercept;
using VALRELIO.Runtime.Biz.Scopes;
using VALRELIO.Runtime.Common.Context;


namespace VALRELIO.Runtime.Biz.Aop
{
    /// <summary>
    /// Wraps each intercepted call in a local-service data-context scope and a platform transaction
    /// scope.
    /// </summary>
    public class TransactionInterceptor : IMethodInterceptor
    {
        public TransactionInterceptor()
        {
        }

        #region IMethodInterceptor成员

        /// <summary>
        /// The transaction commits only if Proceed returns; an exception skips Complete, so
        /// disposing the scope does not commit.
        /// </summary>
        public object Invoke(IMethodInvocation invocation)
        {
            try
            {
                // Entered before the transaction scope is created so the key is already present
                // while the scope is set up and the call runs.
                DataContextManager.ScopeEnter("$__LocalService");

                using (PlatformTransactionScope scope = new PlatformTransactionScope(invocation.Method))
                {
                    var returnObj = invocation.Proceed();

                    scope.Complete();

                    return returnObj;
                }
            }
            finally
            {
                // There need to have this try...finally as other wise the Ambient service's ScopeKeyLocalService record will not leave if current transaction hasn't started new one. 
                DataContextManager.ScopeLeave("$__LocalService");
            }
        }

        #endregion
    }
}
