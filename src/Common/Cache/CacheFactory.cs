/*
 * Keeps named in-process caches. GetInstance returns the one cache stored for a name and creates
 * it on first use. Each cache is a concurrent map from key to object, where Set overwrites and
 * TryGet gives null when the key is absent.
 */
using System.Collections.Concurrent;

namespace VALRELIO.Runtime.Common.Cache
{
    /// <summary>
    /// 进程内缓存，按名称区分。
    /// </summary>
    public interface ICache
    {
        /// <summary>
        /// 取缓存项，不存在时返回 null。
        /// </summary>
        object TryGet(string key);

        void Set(string key, object value);
    }

    public static class CacheFactory
    {
        private static readonly ConcurrentDictionary<string, ICache> _caches = new ConcurrentDictionary<string, ICache>();

        public static ICache GetInstance(string name)
        {
            return _caches.GetOrAdd(name, n => new MemoryCache());
        }

        private class MemoryCache : ICache
        {
            private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

            public object TryGet(string key)
            {
                object value;
                // A stored null value and a missing key both come back as null, so callers cannot
                // tell them apart.
                return _items.TryGetValue(key, out value) ? value : null;
            }

            public void Set(string key, object value)
            {
                _items[key] = value;
            }
        }
    }
}
