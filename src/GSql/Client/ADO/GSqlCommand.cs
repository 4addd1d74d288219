/*
 * GSqlCommand runs GSQL through Mono.Data.Sqlite. Each execution builds a new SqliteCommand from
 * the rewritten text, the connection's inner SQLite connection, the SQLite transaction that
 * GSqlTransaction.For returns, and the parameters the text names. ExecuteNonQuery and
 * ExecuteScalar dispose that inner command as soon as they return. ExecuteDbDataReader instead
 * keeps it in _readerCommand and in the connection's ReaderCommands, so it outlives the returned
 * reader. It is released by the next reader call, by Dispose, or when the connection closes.
 */
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VALRELIO.Runtime.GSql.Client.ADO
{
    /// <summary>
    /// GSQL 命令：把 GSQL 中 SQLite 不支持的写法（SELECT TOP n、表提示 WITH (UPDLOCK,ROWLOCK)）改写后交给 SQLite 执行。
    /// </summary>
    public class GSqlCommand : DbCommand
    {
        /// <summary>
        /// TOP is matched only at the start of the text, after an optional DISTINCT; group 1 keeps
        /// the SELECT prefix and group 2 the row count. Example: "SELECT DISTINCT TOP 5 a FROM t;"
        /// becomes "SELECT DISTINCT a FROM t LIMIT 5".
        /// </summary>
        private static readonly Regex _top = new Regex(@"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
        /// <summary>
        /// This is internal because GSqlTransaction.For also uses it: a query with this hint starts
        /// the SQLite transaction.
        /// </summary>
        internal static readonly Regex LockHint = new Regex(@"\s+WITH\s*\(\s*UPDLOCK\s*(?:,\s*ROWLOCK\s*)?\)", RegexOptions.IgnoreCase);
        private readonly GSqlParameterCollection _parameters = new GSqlParameterCollection();

        /// <summary>
        /// 最后一个读取器的 SQLite 命令，随本命令释放，本命令没有释放时随连接关闭释放（GSqlConnection.ReaderCommands）。
        /// 留给终结器的语句由终结器线程在 Mono.Data.Sqlite 的全局锁下释放，它要等待语句所在的连接，而这个连接可能
        /// 正在等待别的线程的写锁，持有写锁的线程释放命令时又要等待这个全局锁。
        /// </summary>
        private SqliteCommand _readerCommand;

        public GSqlCommand()
        {
        }

        public GSqlCommand(string commandText, GSqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new GSqlConnection Connection { get; set; }

        public new GSqlTransaction Transaction { get; set; }

        /// <summary>
        /// 为 true 时命令释放时关闭其连接。
        /// </summary>
        public bool OwnsConnection { get; set; }

        public new GSqlParameterCollection Parameters
        {
            get { return _parameters; }
        }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (GSqlConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (GSqlTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        /// <summary>
        /// 把 GSQL 改写为 SQLite 的 SQL：SELECT TOP n ... 改为 SELECT ... LIMIT n，去掉表提示 WITH (UPDLOCK,ROWLOCK)
        /// （它的锁由事务取得，见 GSqlTransaction）。
        /// </summary>
        public static string ToSqliteSql(string gsql)
        {
            Match top = _top.Match(gsql);
            if (top.Success)
            {
                // Trailing whitespace and then trailing semicolons are removed so that LIMIT ends
                // up inside the statement, after any ORDER BY; only the leading TOP is rewritten.
                gsql = top.Groups[1].Value + gsql.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[2].Value;
            }
            // The lock hint is removed from every statement, whether or not it had a TOP.
            return LockHint.Replace(gsql, "");
        }

        private SqliteCommand CreateInner()
        {
            // Connection must be set before executing, because its Inner supplies the SQLite
            // connection.
            var inner = new SqliteCommand(ToSqliteSql(CommandText), Connection.Inner);
            inner.CommandTimeout = CommandTimeout;
            if (Transaction != null)
            {
                // For receives the original CommandText, not the rewritten one, so it can still
                // see the lock hint that ToSqliteSql removes.
                inner.Transaction = Transaction.For(CommandText);
            }
            foreach (GSqlParameter p in _parameters)
            {
                // Only the parameters that the statement names are bound.
                if (!Regex.IsMatch(inner.CommandText, ":" + Regex.Escape(p.ParameterName.TrimStart(':')) + @"\b"))
                {
                    continue;
                }
                // Names are given a leading colon if they lack one, so parameters added with or
                // without the colon bind the same way.
                string name = p.ParameterName.StartsWith(":") ? p.ParameterName : ":" + p.ParameterName;
                // A null value becomes DBNull, and a bool becomes 1 or 0, because SQLite has no
                // boolean type.
                object value = p.Value ?? System.DBNull.Value;
                inner.Parameters.Add(new SqliteParameter(name, value is bool ? ((bool)value ? 1 : 0) : value));
            }
            return inner;
        }

        public override void Cancel()
        {
        }

        public override int ExecuteNonQuery()
        {
            using (var inner = CreateInner())
            {
                return inner.ExecuteNonQuery();
            }
        }

        public override object ExecuteScalar()
        {
            using (var inner = CreateInner())
            {
                return inner.ExecuteScalar();
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // The previous reader's command is disposed first, so each GSqlCommand keeps at most
            // one reader command alive.
            ReleaseReaderCommand();
            _readerCommand = CreateInner();
            // Registering the command lets GSqlConnection.Close dispose it even if this
            // GSqlCommand is never disposed.
            Connection.ReaderCommands.Add(_readerCommand);
            return _readerCommand.ExecuteReader(behavior);
        }

        private void ReleaseReaderCommand()
        {
            if (_readerCommand != null)
            {
                Connection.ReaderCommands.Remove(_readerCommand);
                _readerCommand.Dispose();
                _readerCommand = null;
            }
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new GSqlParameter();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The reader command is released only on an explicit Dispose; on the finalizer
                // path it is left for the connection to dispose when it closes.
                ReleaseReaderCommand();
            }
            // The connection is disposed only when this command was marked as its owner and
            // disposal is explicit.
            if (disposing && OwnsConnection && Connection != null)
            {
                Connection.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
