/*
 * Replaces only the first element that matches the predicate; when none matches, the list is left
 * unchanged.
 */
using System;

namespace Sydenor.Utils
{
    public static class ListExtension
    {
        public static void ReplaceWhere<T>(this System.Collections.Generic.List<T> thiz, T element, Predicate<T> match)
        {
            var index = thiz.FindIndex(match);
            if (index != -1)
            {
                thiz[index] = element;
            }
        }
    }
}
