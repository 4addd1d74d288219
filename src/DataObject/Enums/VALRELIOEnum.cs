/*
 * Represents a platform enum value as its type name plus a string value, stored as the value text,
 * and lists of them stored as comma-separated values. EnumFactory builds them from stored text
 * without checking the value against the enum type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.DataObject;

namespace VALRELIO.Runtime.DataObject.Enums
{
    /// <summary>
    /// 平台枚举值：枚举类型名和值，保存为值。
    /// </summary>
    [Serializable]
    public class VALRELIOEnum
    {
        public VALRELIOEnum(string typeName, string value)
        {
            TypeName = typeName;
            Value = value;
        }

        public string TypeName { get; private set; }

        public string Value { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as VALRELIOEnum;
            // Type name and value must both match, compared with ordinal string equality.
            return other != null && other.TypeName == TypeName && other.Value == Value;
        }

        public override int GetHashCode()
        {
            // Only the value is hashed, which stays consistent with Equals.
            return Value == null ? 0 : Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// 平台枚举值的列表，保存为以逗号分隔的值。
    /// </summary>
    public interface IGTPEnumList : IEnumerable<VALRELIOEnum>
    {
    }

    [Serializable]
    public class VALRELIOEnumList : List<VALRELIOEnum>, IGTPEnumList
    {
        public override string ToString()
        {
            // Example: values A and B give "A,B", the form ParseList reads back.
            return string.Join(",", this.Select(e => e.Value));
        }
    }

    /// <summary>
    /// 给定枚举类型的平台枚举值列表。
    /// </summary>
    [Serializable]
    public class VALRELIOEnumList<T> : VALRELIOEnumList
    {
    }

    /// <summary>
    /// 由枚举类型名和文本得到平台枚举值。
    /// </summary>
    public static class EnumFactory
    {
        public static VALRELIOEnum Parse(string typeName, string value)
        {
            return new VALRELIOEnum(typeName, value);
        }

        /// <summary>
        /// 以逗号分隔的值。
        /// </summary>
        public static VALRELIOEnumList ParseList(string typeName, string values)
        {
            var list = new VALRELIOEnumList();
            // StringList.ValueOf yields no items for null or empty text and keeps empty entries,
            // so "A,,B" gives three enum values, the middle one empty.
            list.AddRange(StringList.ValueOf(values).Select(v => Parse(typeName, v)));
            return list;
        }
    }
}
