/*
 * Declares storage of cache item metadata. Init takes a source string and returns the item list
 * synchronously, and the async members add, delete, query and invalidate items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache
{
    public interface ISydenorCacheMetaDataProvider
    {
        List<ISydenorCacheItem> Init(string source);

        Task AddOrUpdate(ISydenorCacheItem item);
        Task Delete(ISydenorCacheItem item);
        Task DeleteAll(IEnumerable<ISydenorCacheItem> items);
        Task DeleteItemsInvalidateOthersAsync(IEnumerable<ISydenorCacheItem> items);
        Task<ISydenorCacheItem> TryGetItemAsync(string id);
        Task InvalidateAllAsync();
        Task InvalidateItemAsync(string id);
    }
}
