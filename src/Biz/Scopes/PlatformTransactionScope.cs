/*
 * Opens a transaction scope around one method call. The constructor reads a TransactionAttribute
 * from the method and turns it into a Spring transaction definition, which it then uses to start a
 * transaction. It does this only when the method's declaring type implements IService. WriteLog
 * later hands the recorded declaring type and method to the callback it receives.
 */
using System;
using System.Reflection;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.Metadata.Common;
using Spring.Transaction;
using Spring.Transaction.Support;

namespace VALRELIO.Runtime.Biz.Scopes
{
    internal class PlatformTransactionScope : DefaultTransactionScope
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<PlatformTransactionScope>();

        private System.Type _declaringType; 
        private MethodInfo _method;

        public PlatformTransactionScope(MethodInfo method) : base(null, true)
        {
            // If the base constructor leaves the scope already disposed, no method is recorded and
            // no transaction is started.
            if (!IsDisposed)
            {
                _declaringType = method.DeclaringType;
                _method = method;
                try
                {
                    ITransactionDefinition definition = GetDefinition(method);
                    if (definition != null)
                    {
                        // A null definition skips initialization, so a method without the
                        // attribute, or one on a non-IService type, gets a scope with no
                        // transaction started here.
                        base.InitializeTransaction(null, definition);
                    }
                }
                catch (System.Exception)
                {
                    // The caller never receives a reference from a constructor that throws, so the
                    // scope disposes itself before rethrowing.
                    Dispose();
                    throw;
                }
            }
        }

        protected override void WriteLog(Action<Type, MethodInfo> callback)
        {
            callback(_declaringType, _method);
        }

        public static ITransactionDefinition GetDefinition(MethodInfo method)
        {
            // For any declaring type that does not implement IService, the attribute stays null
            // and the method returns null.
            bool isService = typeof(IService).IsAssignableFrom(method.DeclaringType);
            TransactionAttribute attribute = null;
            {
                if (isService)
                {
                    attribute = ((TransactionAttribute)(System.Attribute.GetCustomAttribute(method,
                        typeof(TransactionAttribute))));
                }
            }
            DefaultTransactionDefinition definition = null;
            if (attribute != null)
            {
                definition = new DefaultTransactionDefinition();
                // A TransactionType value not matched by any case leaves propagation at the enum's
                // default value.
                TransactionPropagation propagation = default(TransactionPropagation);
                switch (attribute.MethodTransactionType)
                {
                    case TransactionType.Mandatory:
                        propagation = TransactionPropagation.Mandatory;
                        break;
                    case TransactionType.Nested:
                        propagation = TransactionPropagation.Nested;
                        break;
                    case TransactionType.Never:
                        propagation = TransactionPropagation.Never;
                        break;
                    case TransactionType.NotSupported:
                        propagation = TransactionPropagation.NotSupported;
                        break;
                    case TransactionType.Required:
                        propagation = TransactionPropagation.Required;
                        break;
                    case TransactionType.RequiresNew:
                        propagation = TransactionPropagation.RequiresNew;
                        break;
                    case TransactionType.Supports:
                        propagation = TransactionPropagation.Supports;
                        break;
                }
                definition.PropagationBehavior = propagation;
                // Isolation level and timeout always come from the manager's defaults; the
                // attribute only chooses the propagation.
                definition.TransactionIsolationLevel = VALRELIOTransactionManager.DefaultIsolationLevel;
                definition.TransactionTimeout = VALRELIOTransactionManager.DefaultTimeout;
            }
            return definition;
        }
    }
}
