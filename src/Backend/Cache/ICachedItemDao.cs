/*
 * A store of values by string id, with save-or-update, get, exists and delete.
 */
namespace Sydenor.Backend.Cache
{
    public interface ICachedItemDao<T>
    {
        void SaveOrUpdate(string id, T value);
        T Get(string id);
        bool Exists(string id);
        void Delete(string id);
    }
}
