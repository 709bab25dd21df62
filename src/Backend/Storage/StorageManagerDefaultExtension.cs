namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Loading stored JSON with a fallback value.
    /// </summary>
    public static class StorageManagerDefaultExtension
    {
        /// <summary>
        /// The object stored under the key, or defaultValue when nothing is stored there.
        /// </summary>
        public static T LoadJson<T>(this IStorageManager storage, string key, T defaultValue) where T : class
        {
            return storage.LoadJson<T>(key) ?? defaultValue;
        }
    }
}
