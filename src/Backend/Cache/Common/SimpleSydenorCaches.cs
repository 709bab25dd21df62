using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Sydenor.Backend.Cache.Common
{
    /// <summary>
    /// A thread-safe in-memory map of values by id.
    /// </summary>
    public class BasicSimpleTypedSydenorCache<T> : ISimpleTypedSydenorCache<T>
    {
        private readonly ConcurrentDictionary<string, T> items = new ConcurrentDictionary<string, T>();

        public int Count => items.Count;

        /// <summary>
        /// The value under id; default when there is none.
        /// </summary>
        public T Get(string id)
        {
            return items.TryGetValue(id, out var value) ? value : default;
        }

        /// <summary>
        /// Stores the value; true when it differs from the one stored before (or none was).
        /// </summary>
        public bool AddOrUpdate(string id, T newValue)
        {
            var changed = true;
            items.AddOrUpdate(id, newValue, (_, old) =>
            {
                changed = !EqualityComparer<T>.Default.Equals(old, newValue);
                return newValue;
            });
            return changed;
        }

        public void Delete(string id)
        {
            items.TryRemove(id, out _);
        }
    }

    /// <summary>
    /// One int shared between threads.
    /// </summary>
    public class IntInterlockedSimpleOneItemSydenorCache : ISimpleOneItemSydenorCache<int>
    {
        private int value;

        public int Value => Volatile.Read(ref value);

        /// <summary>
        /// Stores the value; true when it differs from the one stored before.
        /// </summary>
        public bool AddOrUpdate(int newValue)
        {
            return Interlocked.Exchange(ref value, newValue) != newValue;
        }
    }

    /// <summary>
    /// One reference shared between threads; null until set.
    /// </summary>
    public class RefInterlockedSimpleOneItemSydenorCache<T> : ISimpleOneItemSydenorCache<T> where T : class
    {
        private T value;

        public T Value => Volatile.Read(ref value);

        /// <summary>
        /// Stores the value; true when it is another object than the one stored before.
        /// </summary>
        public bool AddOrUpdate(T newValue)
        {
            return !ReferenceEquals(Interlocked.Exchange(ref value, newValue), newValue);
        }
    }
}
