/*
 * Splits a query entity's GSQL into a body and its top-level ORDER BY columns, held in
 * SelectBuilder.LocalSql, and rebuilds the statement in ToGsql. Body and OrderBy may be changed
 * between construction and ToGsql. A filter from SqlSupplement wraps the body as subquery Q, so
 * the filter and the sort both act on the query's output columns.
 */
using System.Collections.Generic;
using System.Text;

namespace VALRELIO.Runtime.Metadata.Model.Query.SelectBuilder
{
    /// <summary>
    /// 查询实体的 GSQL：分出最外层的 ORDER BY，可再加过滤条件和排序。
    /// </summary>
    public class GSqlBuilder
    {
        public GSqlBuilder(IQueryEntityInfo queryEntity, string parameterPrefix, string tablePrefix)
        {
            string gsql = queryEntity.GSql;
            // Only an ORDER BY outside parentheses and quotes counts, so a sort inside a subquery
            // stays in the body.
            int orderBy = FindTopLevelOrderBy(gsql);
            SelectBuilder = new SelectBuilder();
            SelectBuilder.LocalSql.Body = orderBy < 0 ? gsql : gsql.Substring(0, orderBy).TrimEnd();
            // The text after the keyword is split on commas, so "ORDER BY a, b DESC" yields " a"
            // and " b DESC", with their leading spaces kept.
            SelectBuilder.LocalSql.OrderBy = orderBy < 0 ? new List<string>()
                : new List<string>(gsql.Substring(orderBy + "ORDER BY".Length).Split(','));
        }

        public SelectBuilder SelectBuilder { get; private set; }

        /// <summary>
        /// 查询的 GSQL；有过滤后缀（以 " and " 开头）时查询作为子查询 Q 再过滤。
        /// </summary>
        public string ToGsql(SqlSupplement supplement)
        {
            var gsql = new StringBuilder(SelectBuilder.LocalSql.Body);
            string suffix = supplement == null || supplement.Where.StrSufix == null ? "" : supplement.Where.StrSufix.ToString();
            // A suffix that is null, empty or only whitespace leaves the body unwrapped.
            if (suffix.Trim().Length > 0)
            {
                // Example: body "SELECT a FROM t", suffix " and a > 1" and order column "a" give
                // "SELECT * FROM (SELECT a FROM t) Q WHERE 1 = 1 and a > 1 ORDER BY a".
                gsql.Insert(0, "SELECT * FROM (").Append(") Q WHERE 1 = 1").Append(suffix);
            }
            if (SelectBuilder.LocalSql.OrderBy.Count > 0)
            {
                gsql.Append(" ORDER BY ").Append(string.Join(",", SelectBuilder.LocalSql.OrderBy));
            }
            return gsql.ToString();
        }

        private static int FindTopLevelOrderBy(string gsql)
        {
            int depth = 0, found = -1;
            bool quoted = false;
            for (int i = 0; i < gsql.Length; i++)
            {
                char c = gsql[i];
                // A quote toggles the quoted state, and characters inside quotes are skipped;
                // parentheses track depth, and each case-insensitive match at depth zero
                // overwrites found, so the last top-level ORDER BY wins.
                if (c == '\'') quoted = !quoted;
                else if (quoted) continue;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && string.Compare(gsql, i, "ORDER BY", 0, 8, true) == 0) found = i;
            }
            return found;
        }
    }

    public class SelectBuilder
    {
        public SelectBuilder()
        {
            LocalSql = new LocalSql();
        }

        public LocalSql LocalSql { get; private set; }
    }

    /// <summary>
    /// 查询的主体和最外层的排序列。
    /// </summary>
    public class LocalSql
    {
        public string Body { get; set; }

        public List<string> OrderBy { get; set; }
    }

    /// <summary>
    /// 加在查询上的 GSQL 片段。
    /// </summary>
    public class SqlSupplement
    {
        public SqlSupplement()
        {
            Where = new SqlFragment();
        }

        public SqlFragment Where { get; private set; }
    }

    public class SqlFragment
    {
        public StringBuilder StrSufix { get; set; }
    }
}
