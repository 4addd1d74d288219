/*
 * Provides sequence numbers from the SYS_SEQUENCE table, incrementing and reading them in one
 * transaction.
 */
using VALRELIO.Runtime.Core.Transactions;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// 数据源上的通用数据访问。
    /// </summary>
    public static class GSqlDataAccess
    {
        /// <summary>
        /// 取序列的下一个值（从 1 开始），序列保存在表 SYS_SEQUENCE 中，第一次使用时创建。
        /// </summary>
        public static long GetNextSequence(string sequenceName, string dataSourceName = "default")
        {
            // Required joins the caller's transaction when there is one, so the increment commits
            // or rolls back with it.
            using (var scope = new DefaultTransactionScope(PropagationOption.Required))
            {
                long value;
                using (var command = ConnectionHelper.CreateCommand(dataSourceName,
                    "UPDATE SYS_SEQUENCE SET CURRENT_VALUE = CURRENT_VALUE + 1 WHERE SEQ_NAME = :name"))
                {
                    command.Parameters.AddWithValue("name", sequenceName);
                    // No row updated means a new sequence, inserted with 1: the first call returns
                    // 1, the next returns 2.
                    if (command.ExecuteNonQuery() == 0)
                    {
                        // The name parameter stays bound across CommandText changes.
                        command.CommandText = "INSERT INTO SYS_SEQUENCE (SEQ_NAME, CURRENT_VALUE) VALUES (:name, 1)";
                        command.ExecuteNonQuery();
                    }
                    command.CommandText = "SELECT CURRENT_VALUE FROM SYS_SEQUENCE WHERE SEQ_NAME = :name";
                    value = System.Convert.ToInt64(command.ExecuteScalar());
                }
                // If a statement throws, the scope ends without Complete, so the increment is
                // rolled back or dooms the joined transaction.
                scope.Complete();
                return value;
            }
        }
    }
}
