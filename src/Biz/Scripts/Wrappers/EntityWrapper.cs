/*
 * Base for the runtime-generated wrapper types that present an IEntity to scripts. It keeps the
 * wrapped entity in one field, exposed to derived and same-assembly code as Target. The string
 * indexer reads and writes through the entity's IAccessor, wrapping entity and list values on the
 * way out and unwrapping wrappers on the way in, so the entity never stores a wrapper. Create
 * turns an entity into its wrapper and is used by the indexer and by EntityListWrapper. The
 * IEntity members forward directly to the wrapped entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Scripts;
using VALRELIO.Runtime.Biz.Scripts.Wrappers.Emit;

namespace VALRELIO.Runtime.Biz.Scripts.Wrappers
{
    /// <summary>
    /// 数据对象元数据包装类
    /// </summary>
    public abstract class EntityWrapper : IEntity, IAccessor
    {
        #region initialize
        static IScriptEngine Engine = ScriptEngineManager.Manager.GetScriptEngine("entityWrapper", true);


        static EntityWrapperFactory _factory = EntityWrapperFactory.Instance;

        /// <summary>
        /// An explicit static constructor removes the beforefieldinit flag, so the static fields
        /// above are initialized when the type is first accessed rather than at an earlier time the
        /// runtime may choose.
        /// </summary>
        static EntityWrapper()
        {
        }
        #endregion //initialize

        #region Private variables
        /// <summary>
        /// 包装的实体对象
        /// </summary>
        private IEntity _target;
        #endregion //Private variables

        protected internal IEntity Target
        {
            get { return _target; }
        }

        protected EntityWrapper(IEntity entity)
        {
            _target = entity;
        }

        /// <summary>
        /// 根据实体属性名返回该实体对应的值
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object this[string propertyName]
        {
            set
            {
                // A wrapped entity or list is stored as its underlying target, which keeps wrapper
                // objects out of the accessor; the target must implement IAccessor or the cast
                // throws InvalidCastException.
                if (value is EntityWrapper)
                {
                    ((IAccessor)_target)[propertyName] = ((EntityWrapper)value)._target;
                }
                else if (value is EntityListWrapper)
                {
                    ((IAccessor)_target)[propertyName] = ((EntityListWrapper)value).Target;
                }
                else
                {
                    ((IAccessor)_target)[propertyName] = value;
                }
            }
            get
            {
                object value = ((IAccessor)_target)[propertyName];
                // A value that is both IEntity and IList becomes an EntityWrapper, because the
                // IEntity test comes first; numbers, strings, null and other values pass through
                // unchanged.
                if (!(value is EntityWrapper))
                {
                    if (value is IEntity)
                    {
                        value = Create(((IEntity)value));
                    }
                    else if (value is IList)
                    {
                        value = new EntityListWrapper(((IList)value));
                    }
                }
                return value;
            }
        }


        #region internal
        /// <summary>
        /// create entity wrapper
        /// </summary>
        internal static EntityWrapper Create(IEntity entity)
        {
            // A null entity gives null instead of a wrapper.
            if (entity == null)
            {
                return null;
            }
            Type entityType = entity.GetType();
            // An entity that is already a wrapper is returned as it is, so wrapping never nests.
            if (entity is EntityWrapper)
            {
                return (EntityWrapper)entity;
            }
            // The factory receives the entity's runtime type, not IEntity, together with the
            // entity itself.
            return _factory.CreateEntityWrapper(entityType, entity);
        }
        #endregion //internal
        #region IEntity 成员

        /// <summary>
        /// 获取实体Key
        /// </summary>
        /// <returns>返回实体 Key对象</returns>
        public IEntityKey EntityKey
        {
            // Gives the same value as GetEntityKey, read from the wrapped entity on each access.
            get
            {
                return _target.GetEntityKey();
            }
        }

        #region IEntity 成员

        /// <summary>
        /// 获取实体Key
        /// </summary>
        /// <returns>返回实体 Key对象</returns>
        public IEntityKey GetEntityKey()
        {
            return _target.GetEntityKey();
        }

        /// <summary>
        /// 获取实体对应列的集合
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public IList GetList(string propertyName)
        {
            return _target.GetList(propertyName);
        }

        /// <summary>
        /// 获取实体字符串类型的值
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public MultilingualString GetMultilingualString(string propertyName)
        {
            return _target.GetMultilingualString(propertyName);
        }

        /// <summary>
        /// 获取实体属性名的集合
        /// </summary>
        /// <returns></returns>
        public string[] GetProperties()
        {
            return _target.GetProperties();
        }

        /// <summary>
        /// 获取实体元数据类型名称
        /// </summary>
        /// <returns></returns>
        public string GetTypeName()
        {
            return _target.GetTypeName();
        }

        /// <summary>
        /// 判断实体指定字段是否Null
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public bool IsNull(string propertyName)
        {
            return _target.IsNull(propertyName);
        }

        /// <summary>
        /// 设置实体字符串类型的值
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void SetMultilingualString(string propertyName, MultilingualString value)
        {
            _target.SetMultilingualString(propertyName, value);
        }

        /// <summary>
        /// 转换实体为字典
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> ToDictionary()
        {
            return _target.ToDictionary();
        }

        /// <summary>
        /// 实体类型名称
        /// </summary>
        public string TypeName
        {
            get { return _target.GetTypeName(); }
        }

        #endregion//IEntity 成员

        /// <summary>
        /// 将实体对象置为null
        /// </summary>
        public void SetNull(string propertyName)
        {
            ((IAccessor)_target).SetNull(propertyName);
        }
        #endregion//IEntity 成员
    }
}
