/*
 * Builds a subclass of EntityWrapper for a given entity type at runtime. The new type is named
 * after the entity type's full name plus "Wrapper", implements IDynamicObject and carries a copy
 * of the entity type's BusinessAttribute. Its constructor takes an IEntity and forwards it to the
 * EntityWrapper base. For each public instance method the entity type declares outside the base
 * entity assembly and the system assembly, it gets a method that fetches the wrapped entity
 * through Target and calls that method with the same arguments.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using VALRELIO.Runtime.Core.Emit;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Scripts.Wrappers.Emit
{
    /// <summary>
    /// 业务元数据对象类型生成器
    /// </summary>
    internal class EntityWrapperTypeGenerator : DynamicTypeGenerator
    {
        #region 构造函数

        public EntityWrapperTypeGenerator(AssemblyBuilder asmBuilder, ModuleBuilder modBuilder)
            : base(asmBuilder, modBuilder)
        {

        }
        #endregion //构造函数

        protected override bool GetTypes(object key, out Type[] types)
        {
            // The key is taken to be the entity type, and exactly one generated type is returned
            // for it.
            types = new[] { CreateWrapperType((Type)key) };
            return true;
        }

        #region 生成器接口成员

        public Type CreateWrapperType(Type rawEntityType)
        {
            TypeBuilder tb = ModBuilder.DefineType(rawEntityType.FullName + "Wrapper",
                                       TypeAttributes.Public | TypeAttributes.Serializable | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, //类型定义
                                       typeof(EntityWrapper),
                                       new[] { typeof(IDynamicObject) });
            CreateConstructor(tb);

            //创建类型通过自定义特性映射实体类型
            BuildCustomAttribute(tb, rawEntityType);

            MethodInfo[] methods = rawEntityType.GetMethods(BindingFlags.Instance | BindingFlags.Public);

            var asmVALRELIO = typeof(VALRELIOEntity).Assembly;
            var asmCommon = typeof(object).Assembly;
            foreach (var method in methods)
            {
                var declType = method.DeclaringType;
                // 忽略实体基础程序集及系统程序集中声明的方法
                if (declType.Assembly == asmVALRELIO || declType.Assembly == asmCommon)
                    continue;
                var pis = method.GetParameters();
                var parameterTypes = pis.Select(pi => pi.ParameterType).ToArray();

                // The signature copies the source method's name, attributes, calling convention,
                // return type and parameter types, so overloads stay separate and scripts see the
                // same members as on the entity.
                var mb = tb.DefineMethod(method.Name, method.Attributes, method.CallingConvention, method.ReturnType, parameterTypes);
                for (int i = 0; i < pis.Length; ++i)
                {
                    var pi = pis[i];
                    // Parameter positions for DefineParameter start at 1, because position 0
                    // denotes the return value.
                    mb.DefineParameter(i + 1, pi.Attributes, pi.Name);
                }
                var il = mb.GetILGenerator();
                il.Emit(OpCodes.Nop);
                LoadThisRenerence(il);
                // Target is protected internal on EntityWrapper, so its getter is fetched with
                // NonPublic binding and GetGetMethod(true).
                var targetGetter = typeof(EntityWrapper).GetProperty("Target", BindingFlags.NonPublic | BindingFlags.Instance).GetGetMethod(true);
                il.Emit(OpCodes.Call, targetGetter);
                // The loop runs from 1 to the parameter count, skipping 0, which in an instance
                // method is the wrapper itself.
                for (int i = 1; i <= parameterTypes.Length; ++i)
                {
                    LoadParameter(il, i);
                }
                // The original method's result, if it has one, stays on the stack and is returned
                // unchanged.
                il.Emit(OpCodes.Call, method);
                il.Emit(OpCodes.Ret);
            }
            return tb.CreateType();
        }

        #region helper methods
        /// <summary>
        /// The entity type must carry a BusinessAttribute; otherwise att is null and reading its
        /// MetadataName throws NullReferenceException.
        /// </summary>
        static void BuildCustomAttribute(TypeBuilder typeBuilder, Type rawEntityType)
        {
            //获取实体类型对象的自定义属性
            Core.Loaders.BusinessAttribute att = ((Core.Loaders.BusinessAttribute)(Attribute.GetCustomAttribute(rawEntityType, typeof(Core.Loaders.BusinessAttribute))));
            typeBuilder.SetCustomAttribute(
                new CustomAttributeBuilder(typeof(Core.Loaders.BusinessAttribute).GetConstructor(new Type[]
			 	{ 
			 		typeof(string),
			 		typeof(Core.Loaders.MetadataRuntimeType)
			 	}),
                    new object[] { att.MetadataName, att.RuntimeType }));
        }

        private void CreateConstructor(TypeBuilder typeBuilder)
        {
            // FamANDAssem (2) combined with Family (4) gives 6, the Public access value, so the
            // generated constructor is public.
            ConstructorBuilder constructorBuilder =
                typeBuilder.DefineConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName,
                                      CallingConventions.Standard,//仅使用该调用约定
                                      new[] { typeof(IEntity) });
            ConstructorInfo baseConstructorInfo = typeof(EntityWrapper).GetConstructor(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                null,
                new[] { typeof(IEntity) },
                null);
            // 加载this和第一个参数，调用基类构造函数
            ILGenerator il = constructorBuilder.GetILGenerator();
            LoadThisRenerence(il);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, baseConstructorInfo);
            il.Emit(OpCodes.Ret);
        }
        #endregion //helper methods

        #endregion //生成器接口成员
    }
}
