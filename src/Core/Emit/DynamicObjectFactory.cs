/*
 * Builds objects of types generated at run time. A DynamicObjectFactory asks its
 * DynamicAssemblyGenerator for the type that belongs to a key. On first use, the assembly
 * generator defines an in-memory, run-only dynamic assembly and module and hands them to its
 * DynamicTypeGenerator. That generator builds the types for each key once and caches them. The
 * factory then invokes the constructor whose parameter types are ArgumentTypes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace VALRELIO.Runtime.Core.Emit
{
    /// <summary>
    /// 标记运行期生成的类型。
    /// </summary>
    public interface IDynamicObject
    {
    }

    /// <summary>
    /// 按键生成类型：每个键生成一次，以后取缓存。
    /// </summary>
    public abstract class DynamicTypeGenerator
    {
        /// <summary>
        /// Caches all generated types for each key; element 0 is the type to instantiate.
        /// </summary>
        private readonly Dictionary<object, Type[]> _types = new Dictionary<object, Type[]>();

        protected DynamicTypeGenerator(AssemblyBuilder asmBuilder, ModuleBuilder modBuilder)
        {
            AsmBuilder = asmBuilder;
            ModBuilder = modBuilder;
        }

        protected AssemblyBuilder AsmBuilder { get; private set; }

        protected ModuleBuilder ModBuilder { get; private set; }

        /// <summary>
        /// 为键生成类型，第一个是要创建实例的类型。
        /// </summary>
        protected abstract bool GetTypes(object key, out Type[] types);

        internal Type GetType(object key)
        {
            lock (_types)
            {
                Type[] types;
                // GetTypes runs only on a cache miss. A false result is not cached, so GetTypes
                // runs again for that key on the next call.
                if (!_types.TryGetValue(key, out types) && GetTypes(key, out types))
                {
                    _types.Add(key, types);
                }
                return types == null ? null : types[0];
            }
        }

        protected static void LoadThisRenerence(ILGenerator il)
        {
            il.Emit(OpCodes.Ldarg_0);
        }

        protected static void LoadParameter(ILGenerator il, int index)
        {
            // Ldarg with a short operand reaches any argument index; in an instance method, index
            // 0 is the this reference.
            il.Emit(OpCodes.Ldarg, (short)index);
        }
    }

    /// <summary>
    /// 运行期生成的程序集，其中的类型由类型生成器生成。
    /// </summary>
    public abstract class DynamicAssemblyGenerator
    {
        private readonly string _assemblyName;
        private DynamicTypeGenerator _typeGenerator;

        protected DynamicAssemblyGenerator(string assemblyName)
        {
            _assemblyName = assemblyName;
        }

        protected DynamicTypeGenerator TypeGenerator
        {
            get
            {
                if (_typeGenerator == null)
                {
                    // With Run access the assembly exists only in memory and cannot be saved.
                    AssemblyBuilder asmBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(_assemblyName), AssemblyBuilderAccess.Run);
                    _typeGenerator = GetTypeGenerator(asmBuilder, asmBuilder.DefineDynamicModule(_assemblyName));
                }
                return _typeGenerator;
            }
        }

        protected abstract DynamicTypeGenerator GetTypeGenerator(AssemblyBuilder asmBuilder, ModuleBuilder modBuilder);

        internal Type GetType(object key)
        {
            // When the type is reached through GetType, this lock also guards the lazy creation in
            // TypeGenerator, so only one dynamic assembly is defined per generator.
            lock (this)
            {
                return TypeGenerator.GetType(key);
            }
        }
    }

    /// <summary>
    /// 创建运行期生成的类型的实例，构造函数的参数类型是 ArgumentTypes。
    /// </summary>
    public abstract class DynamicObjectFactory
    {
        protected abstract DynamicAssemblyGenerator Generator { get; }

        protected abstract Type[] ArgumentTypes { get; }

        protected object CreateObject(object key, object[] args)
        {
            Type type = Generator.GetType(key);
            // Non-public constructors are included, so generated types may keep their constructors
            // hidden.
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ArgumentTypes, null);
            return constructor.Invoke(args);
        }
    }
}
