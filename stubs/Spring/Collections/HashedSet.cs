// Stand-in for Spring.NET's generic sets (Spring.Collections.Generic), which no registry serves:
// only the members that the project calls, kept in a HashSet.
using System.Collections;
using System.Collections.Generic;

namespace Spring.Collections.Generic
{
    /// <summary>A collection that holds each item once.</summary>
    public abstract class Set<T> : ICollection<T>
    {
        protected abstract ICollection<T> Items { get; }

        public int Count { get { return Items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(T item) { Items.Add(item); }
        public void Clear() { Items.Clear(); }
        public bool Contains(T item) { return Items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { Items.CopyTo(array, arrayIndex); }
        public bool Remove(T item) { return Items.Remove(item); }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A set kept in a hash table.</summary>
    public class HashedSet<T> : Set<T>
    {
        private readonly HashSet<T> _items = new HashSet<T>();

        protected override ICollection<T> Items { get { return _items; } }
    }
}
