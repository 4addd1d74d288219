/*
 * Holds the current thread's session context, request context and a count of named scopes.
 * CreateNewRequestContext replaces both contexts together and gives the request a fresh id.
 * ScopeEnter and ScopeLeave raise and lower a nesting count for each name. Every field is
 * thread-static, so a value set on one thread is invisible on any other thread.
 */
using System;
using System.Collections.Generic;

namespace VALRELIO.Runtime.Common.Context
{
    /// <summary>
    /// 当前线程的会话与请求上下文。
    /// </summary>
    public static class DataContextManager
    {
        [ThreadStatic]
        private static SessionContext _sessionContext;

        [ThreadStatic]
        private static RequestContext _requestContext;

        /// <summary>
        /// Nesting depth for each scope name. It is created lazily, so it stays null on a thread
        /// that never entered a scope.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, int> _scopes;

        public static SessionContext SessionContext
        {
            get { return _sessionContext; }
            set { _sessionContext = value; }
        }

        public static RequestContext RequestContext
        {
            get { return _requestContext; }
            set { _requestContext = value; }
        }

        /// <summary>
        /// 以给定用户开始一个新请求：新的会话和请求上下文成为当前上下文。
        /// </summary>
        public static RequestContext CreateNewRequestContext(long userId, string userCode)
        {
            SessionContext = new SessionContext { UserId = userId, UserCode = userCode };
            // Format "N" gives 32 hex digits without hyphens, and BizComponentName is left unset.
            RequestContext = new RequestContext { RequestId = Guid.NewGuid().ToString("N") };
            return RequestContext;
        }

        /// <summary>
        /// 进入一个命名的作用域；同名作用域可以嵌套。
        /// </summary>
        public static void ScopeEnter(string key)
        {
            if (_scopes == null)
            {
                _scopes = new Dictionary<string, int>();
            }
            int level;
            // For a missing key, level stays 0, so the first entry stores 1.
            _scopes.TryGetValue(key, out level);
            _scopes[key] = level + 1;
        }

        public static void ScopeLeave(string key)
        {
            int level;
            if (_scopes != null && _scopes.TryGetValue(key, out level))
            {
                // Leaving at depth 1 removes the name. Leaving a name that was never entered, or
                // leaving it more times than it was entered, does nothing.
                if (level > 1) _scopes[key] = level - 1; else _scopes.Remove(key);
            }
        }
    }

    /// <summary>
    /// 会话上下文：当前用户。
    /// </summary>
    public class SessionContext
    {
        public long UserId { get; set; }

        public string UserCode { get; set; }
    }

    /// <summary>
    /// 请求上下文：请求编号和发起请求的业务组件。
    /// </summary>
    public class RequestContext
    {
        public string RequestId { get; set; }

        public string BizComponentName { get; set; }
    }
}
