/*
 * Renders a condition as projection, operator, then the subquery in parentheses; the subquery is
 * written by EntityServiceUtils.SubSelect with the same context, so its parameters join the outer
 * statement's.
 */
using System;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 子查询条件：投影 运算符 (子查询)，如 "ID in (SELECT ...)"、" exists (SELECT ...)"。
    /// </summary>
    [Serializable]
    public class SubQueryCondition : Condition
    {
        public Projection Projection { get; set; }

        public string Op { get; set; }

        public IEntityQuery SubQuery { get; set; }

        internal override string ToGSql(GSqlContext context)
        {
            // Op is inserted with no added spacing, so it must carry its own, e.g. " in ".
            return Projection.ToGSql(context) + Op + "(" + EntityServiceUtils.SubSelect(SubQuery, context) + ")";
        }
    }
}
