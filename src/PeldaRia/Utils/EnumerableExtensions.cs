using System;
using System.Collections.Generic;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Shortcuts on sequences and collections.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True for null and for a sequence without items.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                return true;
            }

            if (source is ICollection<T> collection)
            {
                return collection.Count == 0;
            }

            if (source is IReadOnlyCollection<T> readOnly)
            {
                return readOnly.Count == 0;
            }

            using (var e = source.GetEnumerator())
            {
                return !e.MoveNext();
            }
        }

        /// <summary>
        /// Runs the action on each item, in order; a null source has no items.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source ?? Array.Empty<T>())
            {
                action(item);
            }
        }

        /// <summary>
        /// The position of the first item equal to the given one, or -1 when none is.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            int index = 0;
            foreach (var element in source)
            {
                if (comparer.Equals(element, item))
                {
                    return index;
                }
                index++;
            }

            return -1;
        }
    }
}
