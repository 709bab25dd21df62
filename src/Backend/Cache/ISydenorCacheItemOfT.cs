/*
 * Adds a typed Get of the covariant value to the item metadata.
 */
namespace Sydenor.Backend.Cache
{
    public interface ISydenorCacheItem<out T> : ISydenorCacheItem
    {
        T Get();
    }
}
