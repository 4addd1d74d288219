/*
 * Turns calls on a mapper interface into named GSQL statements and reads their results back.
 * GetStrongTypedSqlStatement hands out a StatementProxy, whose Run gathers the named values, has
 * BuildGSql expand the statement from the shared _statements table, executes it through
 * ConnectionHelper and maps rows with ReadRow. SelectEntity takes the same BuildGSql path but
 * fills a metadata entity. Values travel out through ToDbValue and back through FromDbValue, so
 * non-database objects round-trip as serialized bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.GSql.Client.ADO;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.NamedSql.Bindings;

namespace VALRELIO.Runtime.NamedSql
{
    /// <summary>
    /// 命名语句：接口的每个方法运行语句映射文件（已加载程序集中嵌入的 *.sqlmap）中的语句 Namespace.Id，
    /// 在数据源的 GSQL 连接上、当前事务范围内执行。
    /// 语句中 #name# 绑定为参数，$name$ 作为文本放入（表名、列名、已写成 GSQL 的条件或排序、字面量）；
    /// isNotEmpty、isNotNull 元素中的文本只在参数 property 有值时放入。
    /// 参数来自方法的参数名，或唯一的字典参数的键。
    /// </summary>
    public static class NamedSqlUtils
    {
        /// <summary>
        /// Built once, when the class is first used, from the assemblies loaded at that moment;
        /// assemblies loaded later add no statements.
        /// </summary>
        private static readonly Dictionary<string, XmlElement> _statements = LoadStatements();

        /// <summary>
        /// T must be the mapper interface; every call on the returned object goes through
        /// StatementProxy.Invoke against dataSourceName.
        /// </summary>
        public static T GetStrongTypedSqlStatement<T>(string dataSourceName)
        {
            return (T)new StatementProxy(typeof(T), dataSourceName).GetTransparentProxy();
        }

        /// <summary>
        /// 运行命名语句 statementName（Namespace.Id），参数是 parameters 实体的值；结果的第一行按实体属性的列
        /// 转为实体，没有行时返回 null。
        /// </summary>
        public static TEntity SelectEntity<TEntity>(string dataSourceName, string entityName, string statementName, IEntity parameters) where TEntity : IEntity
        {
            var bound = new Dictionary<string, object>();
            // The entity's Values dictionary supplies the statement's named values, as method
            // arguments do for the proxy.
            string gsql = BuildGSql(statementName, ((VALRELIOEntity)parameters).Values, bound);
            IEntityInfo info = MetadataHelper.Instance.GetEntityInfo(entityName);
            using (GSqlCommand command = ConnectionHelper.CreateCommand(dataSourceName, gsql, bound))
            {
                using (DbDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read; any further rows are ignored.
                    if (!reader.Read())
                    {
                        return default(TEntity);
                    }
                    AbstractEntity entity = EntityFactory.CreateEntity(entityName);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // A column maps to the property whose first compiled column, with no
                        // culture, matches its name ignoring case; properties that are not
                        // IPropertyExpression never match, and unmatched columns are skipped.
                        var property = info.GetAllProperties().FirstOrDefault(p => p is IPropertyExpression
                            && string.Equals(((IPropertyExpression)p).CompileDataFieldExpression(null)[0], reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        if (property != null)
                        {
                            entity.SetLoaded(property.Name, EntityService.GSqlContext.FromDbValue(reader[i], property.DataType));
                        }
                    }
                    return (TEntity)(object)entity;
                }
            }
        }

        private static Dictionary<string, XmlElement> LoadStatements()
        {
            var statements = new Dictionary<string, XmlElement>();
            // Dynamic assemblies are left out; each embedded resource whose name ends in .sqlmap
            // is parsed as an XML statement map.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".sqlmap")))
            {
                var document = new XmlDocument();
                document.Load(assembly.GetManifestResourceStream(name));
                string ns = document.DocumentElement.GetAttribute("namespace");
                foreach (XmlElement statement in document.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    // Each child element of the root is a statement keyed by the root's namespace
                    // attribute, a dot and its id; a repeated key keeps the statement read last.
                    statements[ns + "." + statement.GetAttribute("id")] = statement;
                }
            }
            return statements;
        }

        /// <summary>
        /// 把语句写成 GSQL，参数放入 parameters。
        /// </summary>
        internal static string BuildGSql(string statementName, IDictionary<string, object> values, IDictionary<string, object> parameters)
        {
            XmlElement statement;
            if (!_statements.TryGetValue(statementName, out statement))
            {
                throw new InvalidOperationException("未找到命名语句: " + statementName);
            }
            // The steps run in this order: conditional elements are resolved first, then $name$
            // becomes text, then #name# becomes a bound parameter.
            var text = new StringBuilder();
            AppendText(statement, values, text);
            // A null value becomes empty text; a name absent from values throws ArgumentException
            // from Value.
            string gsql = Regex.Replace(text.ToString(), @"\$(\w+)\$", m => Convert.ToString(Value(values, m.Groups[1].Value)));
            // Example: "select * from $table$ where id = #id#" with table="T" and id=5 gives
            // "select * from T where id = :id" and binds id to 5; a repeated #id# binds the same
            // name once.
            return Regex.Replace(gsql, @"#(\w+)#", m =>
            {
                parameters[m.Groups[1].Value] = ToDbValue(Value(values, m.Groups[1].Value));
                return ":" + m.Groups[1].Value;
            });
        }

        /// <summary>
        /// Copies text and CDATA in document order without adding spaces, and enters an element
        /// only when its condition holds.
        /// </summary>
        private static void AppendText(XmlNode node, IDictionary<string, object> values, StringBuilder text)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement)
                {
                    object value;
                    values.TryGetValue(((XmlElement)child).GetAttribute("property"), out value);
                    // Any child element, whatever its name, is a condition on its property
                    // attribute: it is dropped when that value is missing, null or DBNull, and
                    // isNotEmpty also drops an empty string.
                    bool empty = value == null || value is DBNull || (child.Name == "isNotEmpty" && value is string && (string)value == "");
                    if (!empty)
                    {
                        AppendText(child, values, text);
                    }
                }
                else if (child is XmlText || child is XmlCDataSection)
                {
                    text.Append(child.Value);
                }
            }
        }

        /// <summary>
        /// Throws only when the name is absent; a key present with a null value returns null.
        /// </summary>
        private static object Value(IDictionary<string, object> values, string name)
        {
            object value;
            if (!values.TryGetValue(name, out value))
            {
                throw new ArgumentException("命名语句缺少参数: " + name);
            }
            return value;
        }

        /// <summary>
        /// 枚举存为整数，不是数据库类型的对象序列化为字节。
        /// </summary>
        private static object ToDbValue(object value)
        {
            // Strings, byte arrays, DateTime, decimal and primitive types such as int, bool or
            // double pass unchanged.
            if (value == null || value is string || value is byte[] || value is DateTime || value.GetType().IsPrimitive || value is decimal)
            {
                return value;
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value);
            }
            // Anything else, such as a Guid or a custom class, is serialized with BinaryFormatter,
            // so its type must be serializable.
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        private static object FromDbValue(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Nullable types were unwrapped above, so null or DBNull gives null for a reference
            // type and the zero value for a value type.
            if (value == null || value is DBNull)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            // A byte array that is not already the target type is read as BinaryFormatter output,
            // the reverse of ToDbValue.
            if (value is byte[])
            {
                using (var stream = new MemoryStream((byte[])value))
                {
                    return new BinaryFormatter().Deserialize(stream);
                }
            }
            // Enums are rebuilt from the integer, DateTime strings are parsed with the invariant
            // culture, and the rest goes through Convert.ChangeType, so a decimal 3 read into an
            // int gives 3.
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt64(value));
            }
            if (type == typeof(DateTime) && value is string)
            {
                return DateTime.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Types that are read from the first column rather than by member names; object counts as
        /// one, so an object result takes the first column.
        /// </summary>
        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(object) || type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(byte[]);
        }

        /// <summary>
        /// 一行转为结果类型：值类型取第一列；对象的字段或属性按名称（不分大小写）取列。
        /// 没有无参构造函数的类型不运行构造函数，只由各列赋值。
        /// </summary>
        private static object ReadRow(DbDataReader reader, Type type)
        {
            if (IsScalar(type))
            {
                return FromDbValue(reader[0], type);
            }
            // Members are matched by column name ignoring case, public or not; a parameterless
            // constructor runs when present, even a private one.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
            object result = type.GetConstructor(flags, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                // A writable property wins; otherwise a field with the column's name, or that name
                // prefixed with "_", is set, and a column matching neither is skipped.
                System.Reflection.PropertyInfo property = type.GetProperty(name, flags);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(result, FromDbValue(reader[i], property.PropertyType), null);
                    continue;
                }
                FieldInfo field = type.GetField(name, flags) ?? type.GetField("_" + name, flags);
                if (field != null)
                {
                    field.SetValue(result, FromDbValue(reader[i], field.FieldType));
                }
            }
            return result;
        }

        /// <summary>
        /// Stands in for the mapper interface; the instance made by each GetStrongTypedSqlStatement
        /// call keeps the interface type and the data source for all calls made on it.
        /// </summary>
        private class StatementProxy : RealProxy
        {
            private readonly Type _interfaceType;
            private readonly string _dataSourceName;

            public StatementProxy(Type interfaceType, string dataSourceName)
                : base(interfaceType)
            {
                _interfaceType = interfaceType;
                _dataSourceName = dataSourceName;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // An exception is returned inside the message, so the caller sees it thrown from
                // the interface method; out and ref arguments are not set.
                try
                {
                    return new ReturnMessage(Run((MethodInfo)call.MethodBase, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }

            private object Run(MethodInfo method, object[] args)
            {
                // The interface must carry IbatisMapperAttribute and the method a
                // StatementAttribute.
                var mapper = (IbatisMapperAttribute)Attribute.GetCustomAttribute(_interfaceType, typeof(IbatisMapperAttribute));
                var statement = (StatementAttribute)Attribute.GetCustomAttribute(method, typeof(StatementAttribute));
                var parameters = method.GetParameters();
                var values = new Dictionary<string, object>();
                // A method whose only argument is a dictionary takes its values from the entries,
                // whose keys must be strings; otherwise each parameter name maps to its argument,
                // so a null single argument binds under its parameter's name.
                if (args.Length == 1 && args[0] is IDictionary)
                {
                    foreach (DictionaryEntry entry in (IDictionary)args[0])
                    {
                        values[(string)entry.Key] = entry.Value;
                    }
                }
                else
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        values[parameters[i].Name] = args[i];
                    }
                }

                var bound = new Dictionary<string, object>();
                string gsql = BuildGSql(mapper.Namespace + "." + statement.Id, values, bound);
                using (GSqlCommand command = ConnectionHelper.CreateCommand(_dataSourceName, gsql, bound))
                {
                    Type returnType = method.ReturnType;
                    if (statement is SelectOneAttribute || statement is SelectListAttribute)
                    {
                        bool list = statement is SelectListAttribute;
                        // For a list the item type is the return type's first generic argument,
                        // Order for IList<Order>, and the List<Order> returned must fit the
                        // declared return type.
                        Type itemType = list ? returnType.GetGenericArguments()[0] : returnType;
                        IList rows = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            // For a single result the loop stops once one row is held.
                            while (reader.Read() && (list || rows.Count == 0))
                            {
                                rows.Add(ReadRow(reader, itemType));
                            }
                        }
                        // With no row, SelectOne returns null or the value type's zero through
                        // FromDbValue.
                        return list ? rows : rows.Count > 0 ? rows[0] : FromDbValue(null, itemType);
                    }
                    // The count from ExecuteNonQuery, say 3 deleted rows, is converted to a return
                    // type such as int or long; a void method returns null.
                    int count = command.ExecuteNonQuery();
                    return returnType == typeof(void) ? null : Convert.ChangeType(count, returnType);
                }
            }
        }
    }
}
