// Stand-in for Caliburn.Micro's EnumerableExtensions (Apply over a sequence).
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    /// <summary>
    /// Extensions over sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each element, in order.
        /// </summary>
        public static void Apply<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
            {
                action(item);
            }
        }
    }
}
