/*
 * Screens raw condition text before it is used in a statement, rejecting it by pattern rather than
 * by parsing.
 */
using System.Text.RegularExpressions;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.EntityService.Conditions.Uitls
{
    public static class ConditionUtils
    {
        private static readonly Regex _injection = new Regex(
            @";|--|/\*|\*/|\b(insert|update|delete|drop|alter|create|truncate|exec|execute|union|grant|revoke)\b",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// 原生条件表达式中不允许出现语句分隔、注释和修改数据或结构的关键字，否则抛出 VALRELIORuntimeException。
        /// </summary>
        public static void CheckingInjection(string expression)
        {
            // Null passes. Matching ignores case and keywords must stand as whole words, so a
            // column named updated_at passes, while any semicolon, even one inside a quoted
            // literal, is rejected.
            if (expression != null && _injection.IsMatch(expression))
            {
                throw new VALRELIORuntimeException("000002$SQL_INJECTION", expression);
            }
        }
    }
}
