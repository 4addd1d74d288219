/*
 * Binds tree-maintenance statements to methods that each take a string-keyed parameter dictionary.
 * The SelectOne methods read back a single value, and the Update and Delete methods return an int.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.NamedSql.Bindings;

namespace VALRELIO.Runtime.Biz.Service.Tree
{
    /// <summary>
    /// Every method maps by name to a statement in the "VALRELIO.Runtime.TreeOperator" mapper
    /// namespace, so renaming an attribute argument needs the matching statement renamed too.
    /// </summary>
    [IbatisMapper(Namespace = "VALRELIO.Runtime.TreeOperator")]
    public interface ITreeDataService
    {
        /// <summary>
        /// Returns object rather than a numeric type, so callers must convert whatever single value
        /// the statement yields before using it as an order number.
        /// </summary>
        [SelectOne("MaxOrder")]
        object MaxOrder(IDictionary<string, object> paramDict);

        [Update("UpdateCodeLevel")]
        int UpdateCodeLevel(IDictionary<string, object> paramDict);

        [Delete("DeleteTree")]
        int DeleteTree(IDictionary<string, object> paramDict);

        [Update("UpdatePidAndOrder")]
        int UpdatePidAndOrder(IDictionary<string, object> paramDict);

        [Update("UpdateOrderByPid")]
        int UpdateOrderByPid(IDictionary<string, object> paramDict);

        [Update("UpdateCode")]
        int UpdateCode(IDictionary<string, object> paramDict);

        [Update("UpdateName")]
        int UpdateName(IDictionary<string, object> paramDict);

        /// <summary>
        /// Declared as SelectOne with an int result, so the one value the statement yields is read
        /// straight into an int.
        /// </summary>
        [SelectOne("GetChildCountById")]
        int GetChildCountById(IDictionary<string, object> paramDict);

        [Update("UpdateIsleafById")]
        int UpdateIsleafById(IDictionary<string, object> paramDict);

        [SelectOne("ValidatorCodeRepair")]
        int ValidatorCodeRepair(IDictionary<string, object> paramDict);
    }
}
