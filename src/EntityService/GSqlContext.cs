/*
 * Turns property names into column text and values into :_pN parameters or inline literals, and
 * converts values between entity and database forms. Contexts made with For share one parameter
 * dictionary, so a statement and its subqueries number parameters in one sequence. Value and
 * NamedValue both run ToDbValue first, and FromDbValue reverses the mapping when rows are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService
{
    /// <summary>
    /// 把条件、排序和投影写成一个实体上的 GSQL：属性名换成列名，值写成参数（:_pN）或写成字面量。
    /// </summary>
    internal class GSqlContext
    {
        private readonly Dictionary<string, object> _parameters;

        /// <summary>
        /// parameters 为 null 时值写成字面量。
        /// </summary>
        public GSqlContext(IEntityInfo entity, Dictionary<string, object> parameters)
        {
            Entity = entity;
            _parameters = parameters;
        }

        public IEntityInfo Entity { get; private set; }

        public Dictionary<string, object> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// 同一组参数上另一个实体的上下文（子查询用）。
        /// </summary>
        public GSqlContext For(IEntityInfo entity)
        {
            return new GSqlContext(entity, _parameters);
        }

        public IPropertyInfo Property(string propertyName)
        {
            IPropertyInfo property = Entity[propertyName];
            if (property == null)
            {
                // An unknown property name fails here, naming the entity and property, before any
                // statement text is built.
                throw new VALRELIOMetadataException("000003$PROPERTY_NOT_FOUND", Entity.FullName, propertyName);
            }
            return property;
        }

        /// <summary>
        /// 属性的列；多语言属性取给定语言（缺省为当前语言）的列。
        /// </summary>
        public string Column(string propertyName, string cultureKey = null)
        {
            // Only the first compiled field is used; an explicit culture key wins over the current
            // one.
            return ((IPropertyExpression)Property(propertyName)).CompileDataFieldExpression(cultureKey ?? SystemInfo.Instance.CurrentCultureKey)[0];
        }

        /// <summary>
        /// 写入一个值：参数名或字面量。
        /// </summary>
        public string Value(object value)
        {
            value = ToDbValue(value);
            if (_parameters == null)
            {
                return ToLiteral(value);
            }
            // Names follow the dictionary's size: with two entries, the next value becomes :_p2.
            // Entries added by NamedValue also count.
            string name = "_p" + _parameters.Count;
            _parameters.Add(name, value);
            return ":" + name;
        }

        /// <summary>
        /// 加入有名称的参数，字面量模式下返回字面量。
        /// </summary>
        public string NamedValue(string name, object value)
        {
            value = ToDbValue(value);
            if (_parameters == null)
            {
                return ToLiteral(value);
            }
            // The indexer overwrites, so the same name given twice keeps the last value in a
            // single entry.
            _parameters[name] = value;
            return ":" + name;
        }

        /// <summary>
        /// 实体的值在数据库中的形式：字典存代码，枚举存值，列表存以逗号分隔的文本，布尔存 1/0。
        /// </summary>
        public static object ToDbValue(object value)
        {
            if (value is DataDict) return ((DataDict)value).Code;
            if (value is VALRELIOEnum) return ((VALRELIOEnum)value).Value;
            if (value is DataDictList || value is StringList || value is IGTPEnumList) return value.ToString();
            // Booleans become int 1 or 0 and Guids their string form; any other type passes
            // through unchanged.
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is Guid) return value.ToString();
            return value;
        }

        /// <summary>
        /// 数据库中的值转为属性的值。
        /// </summary>
        public static object FromDbValue(object value, DataType dataType)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            // The invariant-culture text is the common source for the string-based cases below.
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            switch (dataType.BasicType)
            {
                case BasicDataType.String:
                    return dataType.IsCollection ? StringList.ValueOf(text) : (object)text;
                case BasicDataType.Text:
                    return text;
                case BasicDataType.DataDict:
                    return dataType.IsCollection ? DataDictList.ValueOf(text, null) : (object)DataDict.ValueOf(text, null);
                case BasicDataType.VALRELIOEnum:
                case BasicDataType.Enum:
                    if (dataType.IsCollection)
                    {
                        var list = new VALRELIOEnumList();
                        // A collection enum is split as a list of values, each wrapped with the
                        // type's full name.
                        list.AddRange(StringList.ValueOf(text).Select(v => new VALRELIOEnum(dataType.FullTypeName, v)));
                        return list;
                    }
                    return new VALRELIOEnum(dataType.FullTypeName, text);
                case BasicDataType.DateTime:
                    // A DateTime from the provider is kept; any other value is parsed as invariant
                    // text.
                    return value is DateTime ? value : DateTime.Parse(text, CultureInfo.InvariantCulture);
                default:
                    // Other types are converted to the property's runtime type, e.g. a database
                    // Int64 becomes Int32 when that is the runtime type.
                    return Convert.ChangeType(value, dataType.BasicRuntimeType, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// GSQL 字面量。
        /// </summary>
        public static string ToLiteral(object value)
        {
            // ToDbValue runs again so a direct call gets the same mapping; true becomes 1.
            value = ToDbValue(value);
            if (value == null || value is DBNull) return "NULL";
            // Quotes are doubled, so it's becomes 'it''s'.
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            // FFFFFFF writes up to seven fraction digits and drops trailing zeros; a whole second
            // prints as HH:mm:ss with no point.
            if (value is DateTime) return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
            // Numbers use the invariant culture, so 1.5 keeps its point in any locale.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
