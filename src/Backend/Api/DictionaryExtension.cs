using System.Collections.Generic;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Lookups on parsed JSON objects.
    /// </summary>
    public static class DictionaryExtension
    {
        /// <summary>
        /// The value under the key, or the type's default when the key is absent.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default;
        }
    }
}
