/*
 * Wraps one primary-key value as query criteria and turns it into an IQuery that selects by that
 * key. The key condition is ANDed with any extra condition set through IExtendConditionInfo.
 * FromValue and the implicit conversions create a KeyCriteria<T> for the key's runtime type,
 * widening int to long first. Properties added with AddProperty feed GetLookup; only the key
 * survives serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Biz.Query
{
    [Serializable]
    public class KeyCriteria : IExtendConditionInfo, ISerializable
    {
        #region common props

        private readonly object _key;
        private Condition _condition;
        private string _joinSneppet;

        public object Key
        {
            get { return _key; }
        }

        #endregion

        internal KeyCriteria(object key)
        {
            // CheckKeyType runs before anything is stored in the new instance.
            DataObject.Entity.AbstractKey.CheckKeyType(key);
            _properties = new List<Property>();
            _key = key;
        }

        #region IExtendConditionInfo Members

        Condition IExtendConditionInfo.Condition { get { return _condition; } set { _condition = value; } }

        string IExtendConditionInfo.JoinSneppet { get { return _joinSneppet; } set { _joinSneppet = value; } }

        #endregion

        public static KeyCriteria FromValue(object key)
        {
            // A null key gives a null criteria rather than an exception.
            if (key == null)
                return null;
            // Widening int here makes FromValue(5) yield KeyCriteria<long>, the same type the
            // implicit conversions from int and long produce.
            key = ProcessKey(key);
            // The generic type is built from the key's runtime type and created through its public
            // KeyCriteria<T>(T) constructor; a Guid key, for instance, gives KeyCriteria<Guid>.
            var type = typeof(KeyCriteria<>).MakeGenericType(key.GetType());
            return (KeyCriteria)Activator.CreateInstance(type, key);
        }

        private static object ProcessKey(object key)
        {
            // Only int is changed; other numeric types such as short pass through with their own
            // type.
            if (key is int)
                return Convert.ChangeType(key, typeof(long));
            return key;
        }


        #region operator overload
        public static implicit operator KeyCriteria(long key)
        {
            return new KeyCriteria<long>(key);
        }

        public static implicit operator KeyCriteria(string key)
        {
            return new KeyCriteria<string>(key);
        }

        public static implicit operator KeyCriteria(int key)
        {
            // The int converts implicitly to long for the KeyCriteria<long> constructor.
            return new KeyCriteria<long>(key);
        }

        #endregion

        /// <summary>
        /// 转换主键条件为EntityQuery sql条件
        /// </summary>
        /// <param name="metadata"></param>
        /// <param name="dsName"></param>
        /// <returns></returns>
        public IQuery ToQuery(IEntityInfo metadata, string dsName = "default")
        {
            var query = QueryFactory.Create(metadata, dsName);

            // The key condition is built first, and the extra condition set through
            // IExtendConditionInfo is combined with it by the & operator.
            Condition keyCondition = ServiceUtils.FromEntityKey(metadata.FullName, _key);
            //append other conditions
            keyCondition &= ((IExtendConditionInfo)this).Condition;

            // An entity query just gets the condition added. Any other query is cast to
            // IPlainQuery and IQueryEntityExtendInitializer, and only this path applies the join
            // snippet.
            if (query is IEntityQuery)
                ((IEntityQuery)query).AddCondition(keyCondition);
            else
            {
                ((IPlainQuery)query).Condition = keyCondition;
                ((IQueryEntityExtendInitializer)query).QueryJoinSnippet = ((IExtendConditionInfo)this).JoinSneppet;
            }

            return query;
        }

        #region Properties Control

        private readonly List<Property> _properties;

        /// <summary>
        /// 添加查询属性
        /// </summary>
        /// <param name="propertyNames">属性名称列表</param>
        /// <returns></returns>
        public KeyCriteria AddProperty(params string[] propertyNames)
        {
            // Each name becomes a Property through Property.New, and the same instance is returned
            // so calls can be chained.
            Array.ForEach(propertyNames, propertyName => _properties.Add(Property.New(propertyName)));
            return this;
        }

        /// <summary>
        /// 添加查询属性
        /// </summary>
        /// <param name="properties">属性名列表</param>
        /// <returns></returns>
        public KeyCriteria AddProperty(params Property[] properties)
        {
            _properties.AddRange(properties);
            return this;
        }

        public Property[] Properties
        {
            // Returns a copy, so changing the array does not change the stored properties.
            get { return _properties.ToArray(); }
        }

        #endregion

        #region ISerializable Implementation

        /// <summary>
        /// Only the key is serialized; added properties, extra condition and join snippet are lost
        /// on a round trip, and the properties start empty after deserializing.
        /// </summary>
        protected KeyCriteria(SerializationInfo info, StreamingContext context)
        {
            _properties = new List<Property>();
            _key = info.GetValue("Key", typeof(object));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Key", _key);
        }

        #endregion

        internal ProjectionLookup GetLookup()
        {
            return Criteria.GetLookup(_properties);
        }

    }

    /// <summary>
    /// Key Search
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class KeyCriteria<T> : KeyCriteria
    {
        #region common props

        public new T Key
        {
            // Casts the stored object back to T; for an int key passed to FromValue(object), T is
            // long, matching the widened stored value.
            get { return (T)base.Key; }
        }

        #endregion

        public KeyCriteria(T key)
            : base(key)
        {
        }

        #region operator overload

        public static implicit operator KeyCriteria<T>(T key)
        {
            return new KeyCriteria<T>(key);
        }

        #endregion

        public static KeyCriteria<T> FromValue(T key)
        {
            return new KeyCriteria<T>(key);
        }

        /// <summary>
        /// The serializer needs this constructor to rebuild the generic type; it only chains to the
        /// base constructor, which restores the key.
        /// </summary>
        protected KeyCriteria(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
