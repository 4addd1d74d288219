/*
 * Intercepts service method calls and sorts any exception by kind. Business exceptions are written
 * as Info trace entries and rethrown. Batch exceptions are logged along with each of their
 * sub-exceptions. Other platform exceptions and database foreign-key exceptions are logged and
 * rethrown. Anything else is wrapped in a VALRELIOServiceException. The general catch first passes
 * the exception through VALRELIOException.GetNativeException and then applies the same type checks
 * to the result.
 */
using System;
using System.Reflection;
using AopAlliance.Aop;
using AopAlliance.Intercept;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Biz.Scopes;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Biz.Aop
{
    class ExceptionInterceptor : IMethodInterceptor
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<ExceptionInterceptor>();

        public object Invoke(IMethodInvocation invocation)
        {
            object retVal = null;

            MethodInfo method = invocation.Method;
            // The declaring type's full name and the method name go into every log message and
            // into the wrapping exception's parameters.
            Type type = invocation.Method.DeclaringType;

            try
            {
                retVal = invocation.Proceed();
            }
            catch (VALRELIOBizException ex)
            {
                logger.WriteTraceLog(LogLevel.Info,"调用服务方法出错。serviceInterfaceName: ["+ type.FullName + "] method: [" + method.Name + "]"+"exception:["+ex.ToString() + "]");
                // A bare throw rethrows the caught object with its stack trace, and business
                // errors are logged as trace entries rather than exception logs.
                throw;
            }
            catch (VALRELIOBatchException batchEx)
            {
                logger.WriteExceptionLog(batchEx, "调用服务方法出错。serviceInterfaceName: [" + type.FullName + "] method: [" + method.Name + "]");
                // ThrowBatchException throws on every path, so this catch never falls through to
                // the return below.
                this.ThrowBatchException(batchEx);
            }
            catch (Exception exception)
            {
                exception = VALRELIOException.GetNativeException(exception);

                if (exception is VALRELIOBizException)
                {
                    logger.WriteTraceLog(LogLevel.Info, "调用服务方法出错。serviceInterfaceName: [" + type.FullName + "] method: [" + method.Name + "]" + "exception:[" + exception.ToString() + "]");
                    // Throwing the variable raises the exception returned by GetNativeException
                    // rather than the one that was caught.
                    throw exception;
                }
                else if (exception is VALRELIOBatchException)
                {
                    logger.WriteExceptionLog(exception, "调用服务方法出错。serviceInterfaceName: [" + type.FullName + "] method: [" + method.Name + "]");
                    this.ThrowBatchException((VALRELIOBatchException)exception);
                }
                else if (exception is VALRELIOException)
                {
                    logger.WriteExceptionLog(exception, "调用服务方法出错。serviceInterfaceName: [" + type.FullName + "] method: [" + method.Name + "]");
                    throw exception;
                }
                else if (exception is DatabaseForeignKeyException)
                {
                    logger.WriteExceptionLog(exception, "调用服务方法出错。serviceInterfaceName: [" + type.FullName + "] method: [" + method.Name + "]");
                    throw exception;
                }
                else
                {
                    logger.WriteExceptionLog(exception, "调用服务方法出错。serviceInterfaceName: [" + type.FullName + "] method: [" + method.Name + "]");
                    // Any exception that is not a platform exception reaches callers as a
                    // VALRELIOServiceException with code 000018, carrying the type and method
                    // names.
                    throw new VALRELIOServiceException(exception, "000018$CALL_SERVICE_ERROR", type.FullName, method.Name);
                }
            }
            // Reached only when Proceed returned normally, since every catch branch ends in a
            // throw.
            return retVal;
        }



        /// <summary>
        /// Logs each sub-exception of the batch, business ones as Info trace entries and the rest
        /// as exception logs, then throws the batch itself. When HasException is false nothing is
        /// logged, but the batch is still thrown.
        /// </summary>
        private void ThrowBatchException(VALRELIOBatchException e)
        {
            if (e.HasException())
            {
                foreach (VALRELIOException subException in e.Exceptions)
                {
                    if (subException is VALRELIOBizException)
                    {
                        logger.WriteTraceLog(LogLevel.Info, "批异常信息。" + "exception:["
                        + subException.ToString() + "]");
                    }
                    else
                    {
                        logger.WriteExceptionLog(subException, "批异常信息。" + "exception:["
                        + subException.ToString() + "]");
                    }
                }
            }

            throw e;
        }
    }
}
