/*
 * Entities keep property values in a name-keyed dictionary and track which names were set since
 * loading or the last acceptance. Every public setter goes through Set, which marks the name
 * changed, while the internal SetLoaded and AcceptChanges clear those marks for data read from or
 * written to the database. Typed getters convert the stored object on each read, and GetEntityKey
 * builds a key from the metadata's key property. The subclasses add only constructors that pass
 * the metadata name down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Runtime.DataObject.Entity
{
    /// <summary>
    /// 实体的基类：按属性名保存值，记录改变的属性。
    /// </summary>
    [Serializable]
    public abstract class VALRELIOEntity : IBaseEntity, IAccessor
    {
        private readonly string _typeName;
        /// <summary>
        /// Absent names and names holding null both read as null; only HasValue tells them apart.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Names marked changed; a name stays here even if it is later set back to its loaded
        /// value.
        /// </summary>
        private readonly HashSet<string> _changed = new HashSet<string>();

        protected VALRELIOEntity(string typeName)
        {
            _typeName = typeName;
        }

        public object this[string propertyName]
        {
            get { return Get(propertyName); }
            set { Set(propertyName, value); }
        }

        public string GetTypeName()
        {
            return _typeName;
        }

        /// <summary>
        /// 主键，实体没有主键或主键没有值时为 null。
        /// </summary>
        public IEntityKey GetEntityKey()
        {
            // convert is false, so the stored key value must already be long, int, string or Guid,
            // or CheckKeyType throws.
            var keyInfo = MetadataHelper.Instance.GetEntityInfo(_typeName).EntityKey;
            object value = keyInfo == null ? null : Get(keyInfo.PropertyName);
            return value == null ? null : AbstractKey.CreateEntityKey(keyInfo, value, false);
        }

        public object Get(string propertyName)
        {
            object value;
            return _values.TryGetValue(propertyName, out value) ? value : null;
        }

        public void Set(string propertyName, object value)
        {
            _values[propertyName] = value;
            // The name is marked changed even when the new value equals the old one.
            _changed.Add(propertyName);
        }

        public string GetString(string propertyName)
        {
            object value = Get(propertyName);
            return value == null ? null : value.ToString();
        }

        public void SetString(string propertyName, string value)
        {
            Set(propertyName, value);
        }

        public long GetLong(string propertyName)
        {
            // Convert.ToInt64 turns a null or missing value into 0, and a string such as "12" into
            // 12.
            return Convert.ToInt64(Get(propertyName));
        }

        public int GetInteger(string propertyName)
        {
            return Convert.ToInt32(Get(propertyName));
        }

        public bool GetBoolean(string propertyName)
        {
            // A missing value reads as false.
            return Convert.ToBoolean(Get(propertyName));
        }

        public IList GetList(string propertyName)
        {
            // A non-list value throws InvalidCastException; null is returned as null.
            return (IList)Get(propertyName);
        }

        public string[] GetProperties()
        {
            // Includes names set to null, since SetNull still stores the key.
            return _values.Keys.ToArray();
        }

        public bool IsNull(string propertyName)
        {
            return Get(propertyName) == null;
        }

        public void SetNull(string propertyName)
        {
            Set(propertyName, null);
        }

        public Dictionary<string, object> ToDictionary()
        {
            // A shallow copy: later Set calls do not show in it, but mutable values are shared
            // with the entity.
            return new Dictionary<string, object>(_values);
        }

        public MultilingualString GetMultilingualString(string propertyName)
        {
            return (MultilingualString)Get(propertyName);
        }

        public void SetMultilingualString(string propertyName, MultilingualString value)
        {
            Set(propertyName, value);
        }

        public ChangeSummary GetChangeSummary()
        {
            return new ChangeSummary(_changed);
        }

        /// <summary>
        /// 实体持有的全部值。
        /// </summary>
        internal IDictionary<string, object> Values
        {
            // The live dictionary; writing to it bypasses change tracking.
            get { return _values; }
        }

        /// <summary>
        /// 实体是否有该属性的值（读取的或设置的）。
        /// </summary>
        internal bool HasValue(string propertyName)
        {
            return _values.ContainsKey(propertyName);
        }

        /// <summary>
        /// 设置从数据库读取的值，不算改变。
        /// </summary>
        internal void SetLoaded(string propertyName, object value)
        {
            _values[propertyName] = value;
            // Removing the mark means a loaded value replaces an unsaved edit and counts as
            // unchanged.
            _changed.Remove(propertyName);
        }

        /// <summary>
        /// 读取或保存后：当前的值都不算改变。
        /// </summary>
        internal void AcceptChanges()
        {
            _changed.Clear();
        }
    }

    /// <summary>
    /// 实体类的基类。
    /// </summary>
    [Serializable]
    public abstract class AbstractEntity : VALRELIOEntity
    {
        protected AbstractEntity(string typeName)
            : base(typeName)
        {
        }
    }

    /// <summary>
    /// 以元数据名构造的普通实体。
    /// </summary>
    [Serializable]
    public class SimpleEntity : AbstractEntity
    {
        public SimpleEntity(string typeName)
            : base(typeName)
        {
        }
    }

    /// <summary>
    /// 树型实体的基类，树的属性见 TreeOperator。
    /// </summary>
    [Serializable]
    public abstract class BaseTree : SimpleEntity
    {
        protected BaseTree(string typeName)
            : base(typeName)
        {
        }
    }

    /// <summary>
    /// 可排序实体的基类：按 OrderNo 排序。
    /// </summary>
    [Serializable]
    public abstract class SortEntity : SimpleEntity
    {
        protected SortEntity(string typeName)
            : base(typeName)
        {
        }
    }
}
