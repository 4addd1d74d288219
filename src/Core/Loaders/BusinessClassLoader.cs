/*
 * Resolves service interfaces by metadata name and creates service instances through a chain of
 * loaders, returning the first non-null answer. The chain starts with a base loader that scans
 * every non-dynamic loaded assembly. InsertLoader places subclasses ahead of it, and their
 * overrides may fall back to the base. Interface and implementation lookups are cached in static
 * dictionaries that every loader shares.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// 找服务接口和服务类：先问放在前面的加载器，最后在已加载的程序集中找：
    /// 接口是标记了 [Business(元数据名)] 的接口，服务类是实现该接口的非抽象类。
    /// </summary>
    public class BusinessClassLoader
    {
        private static readonly List<BusinessClassLoader> _loaders = new List<BusinessClassLoader> { new BusinessClassLoader() };
        private static readonly ConcurrentDictionary<string, Type> _interfaces = new ConcurrentDictionary<string, Type>();
        private static readonly ConcurrentDictionary<Type, Type> _serviceTypes = new ConcurrentDictionary<Type, Type>();

        /// <summary>
        /// 把加载器放在加载器链的给定位置。
        /// </summary>
        public static void InsertLoader(int index, BusinessClassLoader loader)
        {
            lock (_loaders)
            {
                // Index 0 puts a loader ahead of all others, including the built-in scanning
                // loader.
                _loaders.Insert(index, loader);
            }
        }

        /// <summary>
        /// 元数据名对应的服务接口，没有时返回 null。
        /// </summary>
        public static Type GetServiceInterfaceType(string metadataName)
        {
            return Loaders().Select(l => l.GetServiceInterfaceTypeInternal(metadataName)).FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// 实现服务接口的服务实例，没有时（接口为 null 时也）返回 null。
        /// </summary>
        public static object GetService(Type serviceInterfaceType)
        {
            return serviceInterfaceType == null ? null : Loaders().Select(l => l.GetServiceInternal(serviceInterfaceType)).FirstOrDefault(s => s != null);
        }

        private static BusinessClassLoader[] Loaders()
        {
            lock (_loaders)
            {
                // Copying under the lock lets lookups walk a snapshot while loaders are being
                // inserted.
                return _loaders.ToArray();
            }
        }

        protected virtual Type GetServiceInterfaceTypeInternal(string metadataName)
        {
            // GetOrAdd caches the first interface whose BusinessAttribute carries exactly this
            // metadata name.
            return _interfaces.GetOrAdd(metadataName, name => LoadedTypes().FirstOrDefault(t => t.IsInterface
                && Attribute.GetCustomAttribute(t, typeof(BusinessAttribute)) is BusinessAttribute
                && ((BusinessAttribute)Attribute.GetCustomAttribute(t, typeof(BusinessAttribute))).MetadataName == name));
        }

        protected virtual object GetServiceInternal(Type serviceInterfaceType)
        {
            // The implementation is concrete, assignable to the interface and has a public
            // parameterless constructor. The chosen type is cached, but each call creates a new
            // instance.
            Type serviceType = _serviceTypes.GetOrAdd(serviceInterfaceType, intf => LoadedTypes().FirstOrDefault(t => RuntimeResolver.Predicate(t)
                && intf.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null));
            return serviceType == null ? null : Activator.CreateInstance(serviceType);
        }

        private static IEnumerable<Type> LoadedTypes()
        {
            // Dynamic assemblies are skipped, and an assembly that only partly loads contributes
            // the types that did load.
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => RuntimeResolver.ResolveRuntimeTypes(a, t => true));
        }
    }
}
