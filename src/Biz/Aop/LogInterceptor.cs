/*
 * Times each intercepted call with a Stopwatch. Only when the method's declaring type implements
 * IService does it also write a Debug entry before the call and one after it. The two entries are
 * linked by the sequence id from BeginWriteTraceLog, and the second gives the elapsed
 * milliseconds.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using AopAlliance.Aop;
using AopAlliance.Intercept;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Biz.Service;

namespace VALRELIO.Runtime.Biz.Aop
{
    class LogInterceptor : IMethodInterceptor
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<LogInterceptor>();

        public object Invoke(IMethodInvocation invocation)
        {
            MethodInfo method = invocation.Method;

            bool isService = typeof(IService).IsAssignableFrom(method.DeclaringType);

            Stopwatch watch = new Stopwatch();

            Type type = invocation.Method.DeclaringType;

            long seqId = 0;

            if (isService)
            {
                seqId = logger.BeginWriteTraceLog(LogLevel.Debug,
                    string.Format("开始执行方法[{0}.{1}]", type.FullName, method.Name));
            }
            
            object retVal;

            try
            {
                watch.Start();

                retVal = invocation.Proceed();
            }
            finally
            {

                watch.Stop();
            }


            // If Proceed throws, the finally block still stops the stopwatch, but the exception
            // leaves the method before this point, so no end entry is written.
            if (isService)
            {
                logger.EndWriteTraceLog(seqId, LogLevel.Debug,
                string.Format("结束执行方法[{0}.{1}], 总共花费时间 {2}ms", type.FullName, method.Name, watch.ElapsedMilliseconds)); 
            }
            return retVal;
        }
    }
}
