/*
 * Declares mapped SQL statements for reordering records by integer order number; each method binds
 * to its named statement in the sort-service mapper namespace.
 */
namespace VALRELIO.Runtime.Biz.Service.Sort
{
    [VALRELIO.Runtime.NamedSql.Bindings.IbatisMapperAttribute(Namespace = "VALRELIO.Runtime.SortService")]
    public interface ISortDataService<TKey>
    {

        [VALRELIO.Runtime.NamedSql.Bindings.SelectOneAttribute("GetOrderNo")]
        int GetOrderNo(string tableName, TKey id);


        /// <summary>
        /// UpdateByUp and UpdateByDown take order numbers rather than keys; GetOrderNo gives the
        /// order number for a key.
        /// </summary>
        [VALRELIO.Runtime.NamedSql.Bindings.UpdateAttribute("UpdateByUp")]
        int UpdateByUp(string tableName, int id_order, int target_order);


        [VALRELIO.Runtime.NamedSql.Bindings.UpdateAttribute("UpdateByDown")]
        int UpdateByDown(string tableName, int id_order, int target_order);


        [VALRELIO.Runtime.NamedSql.Bindings.UpdateAttribute("UpdateOrderNo")]
        int UpdateOrderNo(string tableName, TKey id, int target_order);
    }
}
