// Stand-in for Unity's visual scripting package (Unity.VisualScripting): the collection helpers the program calls.
using System.Collections.Generic;
using System.Linq;

namespace Unity.VisualScripting
{
    /// <summary>Collection helpers.</summary>
    public static class LinqUtility
    {
        /// <summary>True for a null or empty collection.</summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        /// <summary>The items that are not null.</summary>
        public static IEnumerable<T> NotNull<T>(this IEnumerable<T> enumerable) => enumerable.Where(i => i != null);
    }
}
