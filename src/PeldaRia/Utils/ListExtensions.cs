using System.Collections.Generic;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Shortcuts on lists.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// The item before the one at the index; the default (null) for the first item or an
        /// index outside the list.
        /// </summary>
        public static T GetPrevious<T>(this List<T> list, int index)
        {
            return index > 0 && index <= list.Count ? list[index - 1] : default;
        }
    }
}
