/*
 * Singleton factory that turns an IEntity into an EntityWrapper whose type is generated at
 * runtime. The static constructor fixes the expected constructor signature to one IEntity argument
 * and supplies an EntityWrapperAssemblyGenerator through the Generator override.
 * CreateEntityWrapper hands the entity's type and the entity itself to the inherited CreateObject
 * and casts the result.
 */
using System;
using VALRELIO.Runtime.Core.Emit;
using VALRELIO.Runtime.DataObject.Entity;


namespace VALRELIO.Runtime.Biz.Scripts.Wrappers.Emit
{
    /// <summary>
    /// 业务元数据对象创建工厂
    /// </summary>
    internal class EntityWrapperFactory : DynamicObjectFactory
    {
        static readonly Type[] _argumentTypes;
        static EntityWrapperAssemblyGenerator _generator;
        public readonly static EntityWrapperFactory Instance;

        protected override DynamicAssemblyGenerator Generator
        {
            get { return _generator; }
        }

        protected override Type[] ArgumentTypes
        {
            get { return _argumentTypes; }
        }

        public EntityWrapperFactory()
        { }

        static EntityWrapperFactory()
        {
            _argumentTypes = new[] { typeof(IEntity) };
            Instance = new EntityWrapperFactory();
            _generator = new EntityWrapperAssemblyGenerator();
        }


        #region 创建元数据包装器


        public EntityWrapper CreateEntityWrapper(Type entityType, IEntity entity)
        {
            return (EntityWrapper)CreateObject(entityType, new Object[] { entity });
        }
        #endregion //创建元数据包装器
    }
}
