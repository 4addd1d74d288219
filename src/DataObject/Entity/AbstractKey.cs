/*
 * Keys pair an entity metadata name with a value restricted to long, int, string or Guid.
 * CreateEntityKey optionally converts the value to the key property's runtime type, checks it, and
 * returns a LongKey for integers or a private ObjectKey otherwise; both compare by entity name and
 * value.
 */
using System;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.DataObject.Entity
{
    /// <summary>
    /// 实体的主键值。
    /// </summary>
    public interface IEntityKey
    {
        string EntityName { get; }

        object Value { get; }
    }

    /// <summary>
    /// 主键的基类。主键值可以是 long、int、string 或 Guid。
    /// </summary>
    [Serializable]
    public abstract class AbstractKey : IEntityKey
    {
        protected AbstractKey(string entityName, object value)
        {
            EntityName = entityName;
            Value = value;
        }

        public string EntityName { get; private set; }

        public object Value { get; private set; }

        /// <summary>
        /// 不支持的主键类型抛出 VALRELIORuntimeException。
        /// </summary>
        public static void CheckKeyType(object key)
        {
            if (!(key is long || key is int || key is string || key is Guid))
            {
                // The message argument is the offending type's full name, or "null" when no value
                // was given.
                throw new VALRELIORuntimeException("000001$UNSUPPORTED_KEY_TYPE", key == null ? "null" : key.GetType().FullName);
            }
        }

        /// <summary>
        /// 创建主键；convert 为 true 时先把值转换为主键属性的类型。
        /// </summary>
        public static IEntityKey CreateEntityKey(IEntityKeyInfo keyInfo, object value, bool convert)
        {
            if (convert)
            {
                // Example: with a long key property the string "42" becomes 42L; a value that
                // cannot be converted makes ChangeType throw.
                value = Convert.ChangeType(value, keyInfo.DataType.BasicRuntimeType);
            }
            CheckKeyType(value);
            if (value is long || value is int)
            {
                // int is widened so int 5 and long 5 yield equal keys; a boxed int and a boxed
                // long would otherwise not be Equal.
                return new LongKey(keyInfo.EntityName, Convert.ToInt64(value));
            }
            return new ObjectKey(keyInfo.EntityName, value);
        }

        public override bool Equals(object obj)
        {
            var other = obj as IEntityKey;
            return other != null && other.EntityName == EntityName && Equals(other.Value, Value);
        }

        public override int GetHashCode()
        {
            // Hashes the value only; keys equal by Equals share a value, so they share a hash.
            return Value.GetHashCode();
        }

        [Serializable]
        private class ObjectKey : AbstractKey
        {
            public ObjectKey(string entityName, object value) : base(entityName, value) {}
        }
    }

    /// <summary>
    /// long 类型的主键。
    /// </summary>
    [Serializable]
    public class LongKey : AbstractKey
    {
        public LongKey(string entityName, long value)
            : base(entityName, value)
        {
        }
    }
}
