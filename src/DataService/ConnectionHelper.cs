/*
 * Builds GSQL connections and commands for a named data source, routing commands into the current
 * thread's transaction scope when one exists.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.GSql.Client.ADO;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// 数据源的 GSQL 连接。数据库使用 WAL 日志：读与写互不阻塞，只有写入之间相互等待。
    /// </summary>
    public static class ConnectionHelper
    {
        public static string GetGSqlConnectionString(string dataSourceName)
        {
            // The file name comes from the data source's provider, and WAL journal mode is
            // requested on every connection.
            return "Data Source=" + VALRELIODbProviderFactory.GetDbProvider(dataSourceName).FileName + ";Journal Mode=WAL";
        }

        public static GSqlConnection OpenConnection(string dataSourceName)
        {
            var connection = new GSqlConnection(GetGSqlConnectionString(dataSourceName));
            connection.Open();
            // The connection is returned open and belongs to the caller.
            return connection;
        }

        /// <summary>
        /// 在数据源上创建命令：在事务范围内时使用该事务的连接；否则使用自己的连接，命令释放时关闭。
        /// </summary>
        public static GSqlCommand CreateCommand(string dataSourceName, string gsql)
        {
            GSqlTransaction transaction = DefaultTransactionScope.GetTransaction(dataSourceName);
            if (transaction == null)
            {
                // Outside a scope the command gets a fresh connection that it owns.
                return new GSqlCommand(gsql, OpenConnection(dataSourceName)) { OwnsConnection = true };
            }
            // Inside a scope the shared connection is not owned by the command; the scope closes
            // it when the transaction ends.
            return new GSqlCommand(gsql, (GSqlConnection)transaction.Connection) { Transaction = transaction };
        }

        /// <summary>
        /// 同 CreateCommand(dataSourceName, gsql)，并绑定参数（名称不带 :）。
        /// </summary>
        public static GSqlCommand CreateCommand(string dataSourceName, string gsql, IDictionary<string, object> parameters)
        {
            GSqlCommand command = CreateCommand(dataSourceName, gsql);
            foreach (var p in parameters)
            {
                // Names are added as given; a null dictionary throws on enumeration.
                command.Parameters.AddWithValue(p.Key, p.Value);
            }
            return command;
        }
    }
}
