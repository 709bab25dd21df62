/*
 * A cache of T by string id, with get, add-or-update returning a bool, delete and Count.
 */
namespace Sydenor.Backend.Cache
{
    public interface ISimpleTypedSydenorCache<T>
    {
        T Get(string id);
        bool AddOrUpdate(string id, T newValue);

        void Delete(string id);

        int Count { get; }
    }
}
