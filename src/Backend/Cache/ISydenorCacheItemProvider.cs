/*
 * Declares the source of cache items of T: resolve by id, refresh, load from metadata, delete,
 * update and add. Add can take API response metadata, which defaults to null.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Cache
{
    public interface ISydenorCacheItemProvider<T>
    {
        Task<ISydenorCacheItem<T>> ResolveAsync(string id, CancellationToken ct);
        Task<ISydenorCacheItem<T>> Refresh(ISydenorCacheItem<T> item, CancellationToken ct);
        ISydenorCacheItem<T> Load(ISydenorCacheItem itemDef);
        void Delete(ISydenorCacheItem item);
        ISydenorCacheItem<T> Update(T newValue, ISydenorCacheItem oldCacheItem);
        ISydenorCacheItem<T> Add(string id, T newValue, ApiOperationResponseMetadata apiMetadata = null);
    }
}
