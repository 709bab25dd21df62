/*
 * Set-based exclusion by key, and an order-sensitive hash over a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Utils
{
	public static class LinqExtension
	{
		
		public static IEnumerable<TSource> ExceptBy<TSource, TKey>(
			this IEnumerable<TSource> source,
			IEnumerable<TSource> other,
			Func<TSource, TKey> keySelector)
		{
			var keys = new HashSet<TKey>(other.Select(keySelector));
			foreach (TSource item in source)
			{
				// Add also records each yielded key, so later duplicates in source are dropped
				// too.
				if (keys.Add(keySelector(item)))
				{
					yield return item;
				}
			}
		}
		
		
		public static int GetEnumerableHashCode<T>(this IEnumerable<T> flags)
		{
			// Null gives 0 and empty gives 377; * binds before ^.
			return flags == null ? 0 : flags.Aggregate(377, (current, item) => 397 * current ^ item.GetHashCode());
		}
	}
}
