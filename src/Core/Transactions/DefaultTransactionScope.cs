/*
 * Scopes form a per-thread stack: each new scope records the innermost open one, inherits its
 * transaction context and becomes the innermost itself, and Dispose pops it back off. A context
 * holds one lazily opened connection and transaction per data source name, and ConnectionHelper
 * asks GetTransaction for the innermost scope's transaction when it builds a command. Only the
 * scope that created a context commits or rolls it back, committing only if it was completed and
 * no joined scope left without completing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Spring.Transaction;
using Spring.Transaction.Support;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.GSql.Client.ADO;

namespace VALRELIO.Runtime.Core.Transactions
{
    /// <summary>
    /// 事务范围：Complete 后释放时提交，否则回滚。同一线程上嵌套的范围共用事务，
    /// 每个数据源一个连接；RequiresNew 开始自己的事务。范围必须按后进先出的顺序释放。
    /// </summary>
    public class DefaultTransactionScope : IDisposable
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DefaultTransactionScope>();

        /// <summary>
        /// Innermost open scope on this thread; each thread has its own chain, so a scope is
        /// invisible to other threads.
        /// </summary>
        [ThreadStatic]
        private static DefaultTransactionScope _current;

        private readonly DefaultTransactionScope _previous;
        private TransactionContext _context;
        private bool _ownsContext;
        /// <summary>
        /// True when this scope uses a context created by an outer scope; such a scope can only
        /// mark that context rollback-only.
        /// </summary>
        private bool _joined;
        private bool _completed;

        public DefaultTransactionScope()
            : this(PropagationOption.Required)
        {
        }

        public DefaultTransactionScope(PropagationOption option)
            : this(null, true)
        {
            // The option is mapped to TransactionPropagation by name, so every PropagationOption
            // value needs a same-named member there or Enum.Parse throws.
            InitializeTransaction(null, new DefaultTransactionDefinition { PropagationBehavior = (TransactionPropagation)Enum.Parse(typeof(TransactionPropagation), option.ToString()) });
        }

        /// <summary>
        /// 延迟初始化时范围先沿用当前事务，由 InitializeTransaction 按事务定义决定。
        /// </summary>
        protected DefaultTransactionScope(string dataSourceName, bool delayInitialize)
        {
            // The outer scope's context is inherited before InitializeTransaction runs, which may
            // keep it, replace it or clear it.
            _previous = _current;
            _context = _previous == null ? null : _previous._context;
            _current = this;
            if (!delayInitialize)
            {
                InitializeTransaction(dataSourceName, new DefaultTransactionDefinition());
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// 按事务定义的传播方式加入或开始事务。
        /// </summary>
        protected void InitializeTransaction(string dataSourceName, ITransactionDefinition definition)
        {
            // Supports, and any behavior without a case here, keeps the inherited context as it
            // is.
            switch (definition.PropagationBehavior)
            {
                case TransactionPropagation.Required:
                case TransactionPropagation.Nested:
                    if (_context == null)
                    {
                        StartNew();
                    }
                    break;
                case TransactionPropagation.RequiresNew:
                    StartNew();
                    break;
                case TransactionPropagation.NotSupported:
                    // Clearing only this scope's reference leaves the outer context intact;
                    // GetTransaction returns null here, so commands open their own connections.
                    _context = null;
                    break;
                case TransactionPropagation.Mandatory:
                    if (_context == null)
                    {
                        throw new InvalidOperationException("Mandatory: 当前没有事务");
                    }
                    break;
                case TransactionPropagation.Never:
                    if (_context != null)
                    {
                        throw new InvalidOperationException("Never: 当前已有事务");
                    }
                    break;
            }
            _joined = _context != null && !_ownsContext;
        }

        private void StartNew()
        {
            _context = new TransactionContext();
            _ownsContext = true;
        }

        /// <summary>
        /// 标记范围内的工作已完成。
        /// </summary>
        public void Complete()
        {
            _completed = true;
        }

        /// <summary>
        /// 当前线程的事务在给定数据源上的事务对象，第一次使用时打开连接；没有事务时返回 null。
        /// </summary>
        internal static GSqlTransaction GetTransaction(string dataSourceName)
        {
            // Only the innermost scope is consulted, so a NotSupported scope hides any outer
            // transaction.
            return _current == null || _current._context == null ? null : _current._context.Get(dataSourceName);
        }

        protected virtual void WriteLog(Action<Type, MethodInfo> callback)
        {
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // Throws before IsDisposed is set, so an out-of-order scope stays open and on the
            // stack.
            if (_current != this)
            {
                throw new InvalidOperationException("事务范围没有按照后进先出的方式退出");
            }
            IsDisposed = true;
            _current = _previous;
            if (_ownsContext)
            {
                // Example: an outer Required scope completes but a joined inner scope was disposed
                // without Complete, so RollbackOnly is true and the whole transaction rolls back.
                bool commit = _completed && !_context.RollbackOnly;
                // The base WriteLog ignores the callback, so this trace is written only by an
                // override that invokes it.
                WriteLog((type, method) => logger.WriteTraceLog(LogLevel.Debug, m => m("{0} 事务: {1}.{2}", commit ? "提交" : "回滚", type, method == null ? null : method.Name)));
                _context.End(commit);
            }
            else if (_joined && !_completed)
            {
                _context.RollbackOnly = true;
            }
        }

        /// <summary>
        /// 一个事务：每个数据源一个连接和事务。
        /// </summary>
        private class TransactionContext
        {
            private readonly Dictionary<string, GSqlTransaction> _transactions = new Dictionary<string, GSqlTransaction>();

            public bool RollbackOnly { get; set; }

            public GSqlTransaction Get(string dataSourceName)
            {
                GSqlTransaction transaction;
                if (!_transactions.TryGetValue(dataSourceName, out transaction))
                {
                    // The connection and transaction are created on first use for each data source
                    // and reused by every later command in this context.
                    transaction = (GSqlTransaction)ConnectionHelper.OpenConnection(dataSourceName).BeginTransaction();
                    _transactions.Add(dataSourceName, transaction);
                }
                return transaction;
            }

            public void End(bool commit)
            {
                foreach (GSqlTransaction transaction in _transactions.Values)
                {
                    var connection = transaction.Connection;
                    try
                    {
                        if (commit) transaction.Commit(); else transaction.Rollback();
                    }
                    finally
                    {
                        // The connection is disposed even when Commit or Rollback throws; the
                        // exception then propagates out of End.
                        connection.Dispose();
                    }
                }
            }
        }
    }
}
