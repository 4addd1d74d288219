/*
 * Tracks, per thread, a last-in-first-out chain of method-call scopes. Each new scope remembers
 * the previous Current, raises a thread-static depth counter and becomes Current, and Dispose
 * restores the previous scope. For methods declared on IService implementations it also runs
 * InitContext and, on disposal, may clear DataContextManager's request and session contexts.
 * Scopes must be disposed in reverse order of creation, normally through nested using blocks.
 */
using System.Reflection;
using System;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;
using System.Security.Principal;

namespace VALRELIO.Runtime.Biz.Scopes
{
    /// <summary>
    /// 平台请求上下文范围
    /// </summary>
    internal class PlatformContextScope : IDisposable
    {
        /// <summary>
        /// Current at construction time; Dispose puts it back, so the scopes form a per-thread
        /// linked stack.
        /// </summary>
        private PlatformContextScope _preScope;
        private int _currentLevel;
        private bool _disposed;
        private Type _declaringType;
        private MethodInfo _method;
        private bool _localInvoke;
        private bool _isService;
        private DateTime? _startInvokeServiceTime;
        private static IGTPLog logger = VALRELIOLogManager.GetLogger<PlatformContextScope>();

        /// <summary>
        /// ThreadStatic keeps each thread's chain separate; the field initializers run only once,
        /// so other threads start with null and 0.
        /// </summary>
        [ThreadStatic]
        private static PlatformContextScope _current = null;

        [ThreadStatic]
        private static int _recursiveLevel = 0;

        /// <summary>
        /// 平台请求上下文范围
        /// </summary>
        /// <param name="method">方法内容</param>
        public PlatformContextScope(MethodInfo method)
        {
            _preScope = _current;
            _currentLevel = ++_recursiveLevel;
            _current = this;
            _localInvoke = false;
            _startInvokeServiceTime = null;
            Type declaringType=method.DeclaringType;
            _isService = typeof(IService).IsAssignableFrom(declaringType);
            if (_isService)
            {
                _startInvokeServiceTime = DateTime.Now;
                try
                {
                    // A failure here is logged and rethrown as a service exception naming the type
                    // and method; by this point the scope is already Current and counted.
                    _localInvoke=InitContext();
                }
                catch (Exception)
                {
                    logger.WriteTraceLog(LogLevel.Error, string.Format("转换方法调用上下文对象时出错, 服务名称: {0}, 方法名: {1}", declaringType.FullName, method.Name));
                    throw new VALRELIOServiceException("000011$CONVERT_CONTEXT_FAILURE",declaringType.FullName , method.Name);
                }
            }

            _declaringType = declaringType;
            _method = method;
        }

        /// <summary>
        /// 获取一个值确定当前线程中最接近层次的请求上下文对象
        /// </summary>
        /// <returns>返回对象</returns>
        public static PlatformContextScope Current
        {
            get { return _current; }
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                // Example: an outer scope is at level 1 and an inner scope at 2. Disposing the
                // outer one first finds the counter at 2, not 1, and throws, leaving the chain
                // untouched.
                if (_recursiveLevel != _currentLevel)
                {
                    logger.WriteTraceLog(LogLevel.Error, "请求上下文作用域没有按照后进先出的方式退出");
                    throw new InvalidOperationException("请求上下文作用域没有按照后进先出的方式退出");
                }

                --_recursiveLevel;
                _current = _preScope;
                _disposed = true;
                // Contexts are cleared only for service scopes whose InitContext returned false;
                // InitContext returns true, so service scopes leave both contexts in place here.
                if (!_localInvoke && _isService)
                {
                        DataContextManager.RequestContext = null;
                        DataContextManager.SessionContext = null;
                }
            }
        }
        private bool InitContext()
        {
            return true;
        }
    }
}
