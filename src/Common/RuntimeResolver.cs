/*
 * Resolves types by name or by predicate across the loaded assemblies, and loads an assembly by
 * its simple name when it is not loaded yet. A name lookup returns null on a miss unless
 * throwOnError is set; then ThrowTypeLoadError raises a TypeLoadException. ResolveRuntimeTypes
 * still works on assemblies that only partly load. CreateQualifiedName builds the "FullName,
 * AssemblyName" string that the single-name lookup accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 按名称解析运行期类型。
    /// </summary>
    public static class RuntimeResolver
    {
        /// <summary>
        /// 可以创建实例的类型：非抽象的类。
        /// </summary>
        public static readonly Predicate<Type> Predicate = t => t.IsClass && !t.IsAbstract;

        public static Predicate<Type> IsAssignableTo(Predicate<Type> predicate, Type targetType)
        {
            // Composes with Predicate; for example, IsAssignableTo(Predicate,
            // typeof(AbstractRuntimeListener)) accepts only concrete listener classes.
            return t => predicate(t) && targetType.IsAssignableFrom(t);
        }

        /// <summary>
        /// 按类型名解析，名称可带程序集（"Type, Assembly"），不带时在已加载的程序集中查找。
        /// </summary>
        public static Type ResolveRuntimeType(string typeName, bool throwOnError)
        {
            // Type.GetType handles assembly-qualified names and bare names found in the core
            // library or the calling assembly. For a bare name defined elsewhere it returns null,
            // so each loaded assembly is then asked in turn and the first hit wins.
            Type type = Type.GetType(typeName, false)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null);
            if (type == null && throwOnError)
            {
                ThrowTypeLoadError(string.Format("未找到类型: [{0}]", typeName));
            }
            return type;
        }

        /// <summary>
        /// 在给定程序集中解析类型；程序集不存在时返回 null。
        /// </summary>
        public static Type ResolveRuntimeType(string assemblyName, string fullTypeName, bool throwOnError)
        {
            Assembly assembly = LoadAssembly(assemblyName);
            Type type = assembly == null ? null : assembly.GetType(fullTypeName, false);
            if (type == null && throwOnError)
            {
                ThrowTypeLoadError(string.Format("未找到类型: [{0}, {1}]", fullTypeName, assemblyName));
            }
            return type;
        }

        /// <summary>
        /// 在给定程序集中找第一个满足条件的类型；程序集不存在时返回 null。
        /// </summary>
        public static Type ResolveRuntimeType(string assemblyName, Predicate<Type> predicate)
        {
            Assembly assembly = LoadAssembly(assemblyName);
            return assembly == null ? null : ResolveRuntimeTypes(assembly, predicate).FirstOrDefault();
        }

        public static Type[] ResolveRuntimeTypes(Assembly assembly, Predicate<Type> predicate)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Keeps the types that did load instead of failing the whole assembly; the null
                // entries stand for types that could not load.
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => predicate(t)).ToArray();
        }

        public static string CreateQualifiedName(Type type)
        {
            // Appends only the simple assembly name, with no version or key, giving a string like
            // "A.B.C, MyAssembly".
            return type == null ? null : type.FullName + ", " + type.Assembly.GetName().Name;
        }

        public static void ThrowTypeLoadError(string message)
        {
            throw new TypeLoadException(message);
        }

        private static Assembly LoadAssembly(string assemblyName)
        {
            // Matching by simple name among the assemblies already loaded avoids loading a second
            // copy.
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
            if (assembly == null)
            {
                try
                {
                    // File-not-found and other IO failures from Assembly.Load are IOExceptions and
                    // are swallowed, so a missing assembly yields null. Other load errors still
                    // propagate.
                    assembly = Assembly.Load(assemblyName);
                }
                catch (System.IO.IOException)
                {
                }
            }
            return assembly;
        }
    }
}
