/*
 * Query conditions are built as trees of Condition objects and turned into GSQL text only when
 * ToGSql is called with a GSqlContext, which renders column names and values for the target
 * entity. Comparisons keep property, operator and value, every other factory returns an Expression
 * holding a rendering delegate, and Junction collects any number of children. Contains matches one
 * item inside comma-separated stored text with four patterns per item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.EntityService.Conditions.Uitls;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 集合属性的包含方式：包含全部或任何一个。
    /// </summary>
    public enum ContainType
    {
        All,
        Any
    }

    /// <summary>
    /// 实体查询条件，按属性名写成，在实体上写成 GSQL。
    /// </summary>
    [Serializable]
    public abstract class Condition
    {
        /// <summary>
        /// 在上下文的实体上写成 GSQL。
        /// </summary>
        internal abstract string ToGSql(GSqlContext context);

        /// <summary>
        /// 在实体上写成值为字面量的 GSQL 条件。
        /// </summary>
        public string ToGSQLString(IEntityInfo entity)
        {
            return ToGSql(new GSqlContext(entity, null));
        }

        /// <summary>
        /// null 表示没有条件：另一边原样返回。
        /// </summary>
        public static Condition operator &(Condition lhs, Condition rhs)
        {
            // Example: null & c gives c, so conditions can be accumulated from a null start.
            if (lhs == null) return rhs;
            if (rhs == null) return lhs;
            return And(lhs, rhs);
        }

        public static Condition Equal(string propertyName, object value, string cultureKey = null)
        {
            if (value == null)
            {
                // A null value becomes IS NULL, since "= NULL" matches no row in SQL.
                return IsNull(propertyName, cultureKey);
            }
            return new Comparison(propertyName, " = ", value, cultureKey);
        }

        public static Condition GreatEqual(string propertyName, object value)
        {
            return new Comparison(propertyName, " >= ", value, null);
        }

        public static Condition GreatThan(string propertyName, object value)
        {
            return new Comparison(propertyName, " > ", value, null);
        }

        public static Condition LessEqual(string propertyName, object value)
        {
            return new Comparison(propertyName, " <= ", value, null);
        }

        public static Condition LessThan(string propertyName, object value)
        {
            return new Comparison(propertyName, " < ", value, null);
        }

        /// <summary>
        /// like 比较；escape 为 true 时反斜杠是转义字符（见 PrepareLikePattern）。
        /// </summary>
        public static Condition Like(string propertyName, object value, string cultureKey, bool escape)
        {
            // The ESCAPE clause makes the backslashes added by PrepareLikePattern literal.
            return new Comparison(propertyName, " LIKE ", value, cultureKey) { Suffix = escape ? " ESCAPE '\\'" : "" };
        }

        public static Condition Between(string propertyName, object lower, object higher, string cultureKey = null)
        {
            // BETWEEN includes both bounds.
            return new Expression(c => c.Column(propertyName, cultureKey) + " BETWEEN " + c.Value(lower) + " AND " + c.Value(higher));
        }

        /// <summary>
        /// 值在列表中；列表为空或为 null 时没有行满足。
        /// </summary>
        public static Condition In(string propertyName, IList values)
        {
            if (values == null || values.Count == 0)
            {
                // An empty list renders as 1 = 0 rather than as an empty IN list.
                return AlwaysFalse();
            }
            // Each item is rendered through the context; this column is taken without a culture
            // key.
            return new Expression(c => c.Column(propertyName) + " IN (" + string.Join(", ", values.Cast<object>().Select(c.Value)) + ")");
        }

        public static Condition IsNull(string propertyName, string cultureKey = null)
        {
            return new Expression(c => c.Column(propertyName, cultureKey) + " IS NULL");
        }

        public static Condition IsNotNull(string propertyName, string cultureKey = null)
        {
            return new Expression(c => c.Column(propertyName, cultureKey) + " IS NOT NULL");
        }

        /// <summary>
        /// 集合属性（保存为以逗号分隔的值）包含给定的值；值是列表时须包含其全部的值。
        /// </summary>
        public static Condition Contains(string propertyName, object value)
        {
            return Contains(propertyName, value, ContainType.All);
        }

        public static Condition Contains(string propertyName, object value, ContainType containType)
        {
            // A string is one item even though it is enumerable; any other non-enumerable value is
            // wrapped as a single item.
            IEnumerable items = value is string || !(value is IEnumerable) ? new[] { value } : (IEnumerable)value;
            // With no items, All renders 1 = 1 and Any renders 1 = 0.
            Junction junction = containType == ContainType.All ? Conjunction() : Disjunction();
            foreach (object item in items)
            {
                // Equal compares the unescaped text, while the LIKE patterns use the escaped form.
                string text = Convert.ToString(GSqlContext.ToDbValue(item));
                string escaped = PrepareLikePattern(text, new StringBuilder()).ToString();
                // The four patterns match the item as the whole text, first ("a,%"), last ("%,a")
                // or in the middle ("%,a,%"); example: stored "x,a,y" matches the middle pattern,
                // and "xa,y" matches none.
                junction.Add(Or(Or(Equal(propertyName, text), Like(propertyName, escaped + ",%", null, true)),
                    Or(Like(propertyName, "%," + escaped, null, true), Like(propertyName, "%," + escaped + ",%", null, true))));
            }
            return junction;
        }

        public static Condition Not(Condition condition)
        {
            // The whole inner condition is negated as one parenthesized unit.
            return new Expression(c => "NOT (" + condition.ToGSql(c) + ")");
        }

        public static Condition And(Condition lhs, Condition rhs)
        {
            // Each side is parenthesized so mixed AND and OR keep their grouping.
            return new Expression(c => "(" + lhs.ToGSql(c) + ") AND (" + rhs.ToGSql(c) + ")");
        }

        public static Condition Or(Condition lhs, Condition rhs)
        {
            return new Expression(c => "(" + lhs.ToGSql(c) + ") OR (" + rhs.ToGSql(c) + ")");
        }

        /// <summary>
        /// 全部满足的条件组，空组总是满足。
        /// </summary>
        public static Junction Conjunction()
        {
            return new Junction(" AND ", "1 = 1");
        }

        /// <summary>
        /// 任何一个满足的条件组，空组总不满足。
        /// </summary>
        public static Junction Disjunction()
        {
            return new Junction(" OR ", "1 = 0");
        }

        public static Condition AlwaysTrue()
        {
            return new Expression(c => "1 = 1");
        }

        public static Condition AlwaysFalse()
        {
            return new Expression(c => "1 = 0");
        }

        /// <summary>
        /// 原生的 GSQL 条件表达式，参数写作 :name；needCheckingInjection 为 true 时检查注入。
        /// </summary>
        public static Condition Raw(string rawExpression, IDictionary<string, object> parameters, bool needCheckingInjection)
        {
            if (needCheckingInjection)
            {
                // The check runs once when the condition is built, on the raw text before
                // parameters are substituted.
                ConditionUtils.CheckingInjection(rawExpression);
            }
            return new Expression(c =>
            {
                string expression = rawExpression;
                if (parameters != null)
                {
                    // Longest names go first so that replacing :id does not corrupt :idx; with the
                    // shorter name first, ":idx" would become the id value followed by "x".
                    foreach (var p in parameters.OrderByDescending(p => p.Key.Length))
                    {
                        // Plain text replacement: every occurrence of ":name" is replaced with
                        // what the context's NamedValue returns.
                        expression = expression.Replace(":" + p.Key, c.NamedValue(p.Key, p.Value));
                    }
                }
                return "(" + expression + ")";
            });
        }

        /// <summary>
        /// 转义 like 模式中的通配符：\ % _ 前加反斜杠。
        /// </summary>
        public static StringBuilder PrepareLikePattern(string input, StringBuilder builder)
        {
            // Example: "50%_a\b" becomes "50\%\_a\\b".
            foreach (char c in input)
            {
                if (c == '\\' || c == '%' || c == '_')
                {
                    builder.Append('\\');
                }
                builder.Append(c);
            }
            return builder;
        }

        /// <summary>
        /// 值的 GSQL 字面量，如字符串 'a''b'、数字 12.5、NULL。
        /// </summary>
        public static string ConvertToGSqlLiteral(object value)
        {
            return GSqlContext.ToLiteral(value);
        }

        [Serializable]
        private class Comparison : Condition
        {
            private readonly string _propertyName;
            private readonly string _operator;
            private readonly object _value;
            private readonly string _cultureKey;

            public Comparison(string propertyName, string op, object value, string cultureKey)
            {
                _propertyName = propertyName;
                _operator = op;
                _value = value;
                _cultureKey = cultureKey;
                // Empty by default, so only Like appends anything.
                Suffix = "";
            }

            public string Suffix { get; set; }

            internal override string ToGSql(GSqlContext context)
            {
                // Example: Comparison("Age", " >= ", 18) renders the context's column for Age,
                // then " >= ", then the context's rendering of 18.
                return context.Column(_propertyName, _cultureKey) + _operator + context.Value(_value) + Suffix;
            }
        }

        [Serializable]
        private class Expression : Condition
        {
            /// <summary>
            /// Rendering is deferred, so one condition can be rendered against different contexts.
            /// </summary>
            private readonly Func<GSqlContext, string> _render;

            public Expression(Func<GSqlContext, string> render)
            {
                _render = render;
            }

            internal override string ToGSql(GSqlContext context)
            {
                return _render(context);
            }
        }
    }

    /// <summary>
    /// 条件组：全部满足（Conjunction）或任何一个满足（Disjunction）。
    /// </summary>
    [Serializable]
    public class Junction : Condition
    {
        private readonly List<Condition> _conditions = new List<Condition>();
        private readonly string _operator;
        private readonly string _empty;

        internal Junction(string op, string empty)
        {
            _operator = op;
            _empty = empty;
        }

        public Junction Add(Condition condition)
        {
            _conditions.Add(condition);
            // Returns itself so calls can be chained.
            return this;
        }

        internal override string ToGSql(GSqlContext context)
        {
            if (_conditions.Count == 0)
            {
                // 1 = 1 for Conjunction and 1 = 0 for Disjunction.
                return _empty;
            }
            // Example: a Conjunction of A and B renders "(A) AND (B)".
            return string.Join(_operator, _conditions.Select(c => "(" + c.ToGSql(context) + ")"));
        }
    }
}
