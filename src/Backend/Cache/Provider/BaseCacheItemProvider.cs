/*
 * Base for cache item providers. It holds the SydenorCacheSetup, which must not be null, and
 * leaves resolving, refreshing, loading, deleting, adding and updating items to subclasses.
 * IsNewer is a shared check for whether an API response carries newer data than a cached item.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Cache.Provider
{
    public abstract class BaseCacheItemProvider<T> : ISydenorCacheItemProvider<T>
    {
        protected SydenorCacheSetup CacheSetup { get; }

        protected BaseCacheItemProvider(SydenorCacheSetup setup)
        {
            CacheSetup = setup ?? throw new ArgumentNullException(nameof(setup));
        }
        
        protected static bool IsNewer(ApiOperationResponseMetadata responseMetadata, ISydenorCacheItem item)
        {
            // The timestamp decides only when both ETags are present and equal. For example, the
            // same ETag with LastModified later than LastUpdated gives true, and an earlier or
            // equal LastModified gives false.
            if (responseMetadata != null
                && !string.IsNullOrEmpty(responseMetadata.ETag)
                && !string.IsNullOrEmpty(item.ETag)
                && responseMetadata.ETag == item.ETag)
            {
                return responseMetadata.LastModified > item.LastUpdated;
            }

            // A null response, a missing ETag on either side or different ETags all count as
            // newer.
            return true;
        }

        public abstract Task<ISydenorCacheItem<T>> ResolveAsync(string id, CancellationToken ct);
        public abstract Task<ISydenorCacheItem<T>> Refresh(ISydenorCacheItem<T> item, CancellationToken ct);
        public abstract ISydenorCacheItem<T> Load(ISydenorCacheItem itemDef);
        public abstract void Delete(ISydenorCacheItem item);
        public abstract ISydenorCacheItem<T> Update(T newValue, ISydenorCacheItem oldCacheItem);
        public abstract ISydenorCacheItem<T> Add(string id, T newValue, ApiOperationResponseMetadata apiMetadata = null);
    }
}
