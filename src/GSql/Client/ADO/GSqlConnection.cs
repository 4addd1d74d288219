/*
 * GSqlConnection hands its state, connection string and lifetime to one SqliteConnection, which
 * GSqlCommand and GSqlTransaction reach through Inner. Open sets a busy timeout on that
 * connection. Close first disposes any reader commands that are still registered and then closes
 * it. GSqlTransaction delays the SQLite transaction: For begins one on the first statement that is
 * not a plain SELECT or that carries a lock hint. Commit, Rollback and Dispose act only once that
 * transaction exists.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VALRELIO.Runtime.GSql.Client.ADO
{
    /// <summary>
    /// GSQL 连接：在 SQLite 数据库文件上运行 GSQL。
    /// </summary>
    public class GSqlConnection : DbConnection
    {
        private readonly SqliteConnection _inner = new SqliteConnection();

        /// <summary>
        /// 连接上还没有随其 GSqlCommand 释放的读取器命令（调用者可能不释放命令），在连接关闭时释放。
        /// </summary>
        internal readonly List<SqliteCommand> ReaderCommands = new List<SqliteCommand>();

        public GSqlConnection()
        {
        }

        public GSqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner
        {
            get { return _inner; }
        }

        public override string ConnectionString
        {
            get { return _inner.ConnectionString; }
            set { _inner.ConnectionString = value; }
        }

        public override string Database
        {
            get { return _inner.Database; }
        }

        public override string DataSource
        {
            get { return _inner.DataSource; }
        }

        public override string ServerVersion
        {
            get { return _inner.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return _inner.State; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            _inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            _inner.Open();
            using (var pragma = _inner.CreateCommand())
            {
                pragma.CommandText = "PRAGMA busy_timeout = 30000";
                pragma.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            // Leftover reader commands are disposed before the inner connection closes, and the
            // list is then cleared so a second Close does not dispose them again.
            ReaderCommands.ForEach(command => command.Dispose());
            ReaderCommands.Clear();
            _inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolationLevel argument is ignored; every transaction reports ReadCommitted.
            return new GSqlTransaction(this);
        }

        public new GSqlCommand CreateCommand()
        {
            return new GSqlCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Close runs before the inner connection is disposed, so registered reader
                // commands are released first.
                Close();
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// GSQL 连接上的事务。与 SQL Server 的 READ COMMITTED 一样，查询不持锁：第一条写语句之前的查询在 SQLite
    /// 事务之外运行；第一条写语句或带 WITH (UPDLOCK) 的查询开始 SQLite 事务（BEGIN IMMEDIATE），此后写锁一直保持到提交或回滚。
    /// 这样一个线程在自己的事务里只读过数据时，另一个连接（如调度器的作业存储）仍可以写入。
    /// </summary>
    public class GSqlTransaction : DbTransaction
    {
        /// <summary>
        /// A statement counts as a query only if its first word is SELECT; anything else is treated
        /// as a write.
        /// </summary>
        private static readonly Regex _query = new Regex(@"^\s*SELECT\b", RegexOptions.IgnoreCase);
        private readonly GSqlConnection _connection;

        internal GSqlTransaction(GSqlConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// 还没有写语句时为 null。
        /// </summary>
        internal SqliteTransaction Inner { get; private set; }

        /// <summary>
        /// 语句要在其中运行的 SQLite 事务：写语句需要时开始它；事务开始之前的查询得到 null。
        /// </summary>
        internal SqliteTransaction For(string sql)
        {
            // Example with no transaction yet: For("SELECT * FROM t") returns null, so the query
            // runs outside any transaction. For("UPDATE t ...") or a SELECT with WITH (UPDLOCK)
            // begins the transaction. From then on every call, SELECT or not, returns that same
            // transaction.
            if (Inner == null && (!_query.IsMatch(sql) || GSqlCommand.LockHint.IsMatch(sql)))
            {
                Inner = _connection.Inner.BeginTransaction();
            }
            return Inner;
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return IsolationLevel.ReadCommitted; }
        }

        public override void Commit()
        {
            // If no statement ever started a SQLite transaction, there is nothing to commit and
            // this does nothing.
            if (Inner != null)
            {
                Inner.Commit();
            }
        }

        public override void Rollback()
        {
            if (Inner != null)
            {
                Inner.Rollback();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The SQLite transaction exists only after a write or locking statement, so there may
            // be nothing to dispose.
            if (disposing && Inner != null)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
