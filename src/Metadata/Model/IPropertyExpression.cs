/*
 * Declares how a column-backed property compiles to its data columns, and parses a property's
 * extension text into key-value pairs that GetValue looks up by key.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 有对应数据列的属性：可以编译为列表达式。
    /// </summary>
    public interface IPropertyExpression
    {
        /// <summary>
        /// 给定语言下属性对应的列；多语言属性每种语言一列（列名_语言）。
        /// </summary>
        string[] CompileDataFieldExpression(string cultureKey);
    }

    /// <summary>
    /// 属性的扩展数据。
    /// </summary>
    public class ExtData
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ExtData(string text)
        {
            // Entries are split on ';' with empty ones dropped, and each is cut at its first ':'
            // with both sides trimmed, so "a: 1;b:x:y" gives a="1" and b="x:y"; a repeated key
            // keeps its last value.
            foreach (string pair in (text ?? "").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = pair.IndexOf(':');
                _values[pair.Substring(0, colon).Trim()] = pair.Substring(colon + 1).Trim();
            }
        }

        /// <summary>
        /// 扩展数据的值，没有时返回 null。
        /// </summary>
        public string GetValue(string key)
        {
            string value;
            return _values.TryGetValue(key, out value) ? value : null;
        }
    }
}
