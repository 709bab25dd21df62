/*
 * List helpers for taking the last n items as an array and for reading the item before a given
 * index.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Utils
{
    public static class ListUtils
    {
        public static T[] GetLast<T>(List<T> list, int n)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            if (n < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(n), "n must be 0 or greater");
            }

            // When n covers the whole list, a full copy is returned; otherwise 5 items and n = 2
            // give the items at indexes 3 and 4.
            if (n >= list.Count)
            {
                return list.ToArray();
            }
            
            var result = new T[n];
            var startIdx = list.Count - n;
            
            for (var i = 0; i < n; i++)
            {
                result[i] = list[startIdx + i];
            }

            return result;
        }

        public static T GetPrevious<T>(this List<T> list, int index)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            // Index 0 or any index above Count gives default(T), while an index equal to Count
            // returns the last item.
            if (index < 1 || index > list.Count)
            {
                return default(T);
            }

            return list[index - 1];
        }   
    }
}
