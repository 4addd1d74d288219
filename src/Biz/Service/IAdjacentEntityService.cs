using VALRELIO.Runtime.NamedSql.Bindings;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 得到相邻实体
    /// </summary>
    [IbatisMapper(Namespace = "VALRELIO.Runtime.Biz.Service.EntityService")]
    public interface IAdjacentEntityService
    {
        /// <summary>
        /// 获取实体Id
        /// </summary>
        /// <param name="tableName">实体表名</param>
        /// <param name="keyName">主键名称</param>
        /// <param name="keyValue">主键值</param>
        /// <param name="sortParam">排序字段</param>
        /// <param name="filter">过滤字段</param>
        /// <param name="next">下一个</param>
        /// <param name="desc">升序/降序</param>
        [SelectOne("GetEntityID")]
        object GetEntityID(string tableName, string keyName, object keyValue, string sortParam, string filter,
            string next, string desc);

        /// <summary>
        /// 获取头尾ID
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="keyName">主键名称</param>
        /// <param name="sortParam">排序字段</param>
        /// <param name="filter">过滤条件</param>
        /// <param name="minMax">指定Sql-“MIN”，“MAX”</param>
        [SelectOne("GetTopEntityID")]
        object GetTopEntityID(string tableName, string keyName, string sortParam, string filter, string minMax);
    }
}
