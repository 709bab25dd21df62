/*
 * String key-value store with has, get, set and delete, plus a separate Save call.
 */
namespace Sydenor.Backend.Storage.KeyValueStorage
{
    public interface IKeyValueStorage
    {
        void DeleteKey(string key);
        bool HasKey(string key);
        string GetString(string key);
        void SetString(string key, string value);
        void Save();
    }
}
