/*
 * Value types stored as comma-separated text: DataDict pairs a code with display text and is
 * stored as the code, while DataDictList and StringList parse and print comma-separated text
 * through the shared Split.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Runtime.DataObject
{
    /// <summary>
    /// 数据字典值：代码和显示文本，保存为代码。
    /// </summary>
    [Serializable]
    public class DataDict
    {
        public string Code { get; private set; }

        public string Text { get; private set; }

        public static DataDict ValueOf(string code, string text)
        {
            return new DataDict { Code = code, Text = text };
        }

        public override bool Equals(object obj)
        {
            var other = obj as DataDict;
            // Equality uses the code only, so ("A","x") equals ("A","y").
            return other != null && other.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code == null ? 0 : Code.GetHashCode();
        }

        public override string ToString()
        {
            return Code;
        }
    }

    /// <summary>
    /// 数据字典值的列表，保存为以逗号分隔的代码。
    /// </summary>
    [Serializable]
    public class DataDictList : List<DataDict>
    {
        /// <summary>
        /// 由以逗号分隔的代码和文本构造。
        /// </summary>
        public static DataDictList ValueOf(string codes, string texts)
        {
            var list = new DataDictList();
            string[] codeArray = Split(codes);
            string[] textArray = Split(texts);
            for (int i = 0; i < codeArray.Length; i++)
            {
                // Texts pair with codes by position; with codes "A,B" and texts "x" the result is
                // (A,x) and (B,null), and surplus texts are ignored.
                list.Add(DataDict.ValueOf(codeArray[i], i < textArray.Length ? textArray[i] : null));
            }
            return list;
        }

        internal static string[] Split(string text)
        {
            // Null or empty text gives no items; otherwise empty entries and surrounding spaces
            // are kept, so "A, B" gives "A" and " B".
            return string.IsNullOrEmpty(text) ? new string[0] : text.Split(',');
        }

        public override string ToString()
        {
            // Prints only the codes, dropping the texts.
            return string.Join(",", this.Select(d => d.Code));
        }
    }

    /// <summary>
    /// 字符串列表，保存为以逗号分隔的文本。
    /// </summary>
    [Serializable]
    public class StringList : List<string>
    {
        public static StringList ValueOf(string text)
        {
            var list = new StringList();
            list.AddRange(DataDictList.Split(text));
            return list;
        }

        public override string ToString()
        {
            return string.Join(",", this);
        }
    }
}
