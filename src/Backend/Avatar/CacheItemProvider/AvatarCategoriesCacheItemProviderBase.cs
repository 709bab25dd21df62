/*
 * Caches one dataset per subclass, fetched from the auth API gateway and kept in the file-storage
 * item DAO inherited from BaseFileStorageCacheItemProvider. Each subclass supplies the single item
 * id it answers for and a factory for the gateway operation. ResolveAsync fetches on first request
 * and passes the result to Add. Refresh fetches again and overwrites storage only when the
 * response metadata is newer. Load reads a stored item back, and Update writes a value supplied by
 * the caller. The timestamps set by Add, Update and Refresh come from the injected date-time
 * provider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    /// <summary>
    /// T must have a parameterless constructor so that an empty instance can take the place of a
    /// missing response body.
    /// </summary>
    public abstract class AvatarCategoriesCacheItemProviderBase<T> : BaseFileStorageCacheItemProvider<T> where T : new()
    {
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        /// <summary>
        /// This is the only id ResolveAsync accepts, and each subclass fixes it to a constant.
        /// </summary>
        protected abstract string SingleItemId { get; }

        /// <summary>
        /// The factory is called again for each ResolveAsync and Refresh, so every request gets its
        /// own operation, and its ResponseMetadata is read after SendAsync completes.
        /// </summary>
        protected abstract BaseAuthApiGatewayOperation<T> CreateAuthApiGatewayOperation(CancellationToken ct);

        public AvatarCategoriesCacheItemProviderBase(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(setup)
        {
            this.httpRequestManager = httpRequestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;

        }
        
        public override ISydenorCacheItem<T> Load(ISydenorCacheItem itemDef)
        {
            // Returns null instead of throwing when the definition is null, has an empty id, or
            // nothing is stored under that id.
            if (itemDef == null || string.IsNullOrEmpty(itemDef.Id) || !ItemDao.Exists(itemDef.Id)) return null;

            var value = ItemDao.Get(itemDef.Id);
            return new BasicCacheItem<T>(itemDef, value);
        }

        public override async Task<ISydenorCacheItem<T>> Refresh(ISydenorCacheItem<T> item, CancellationToken ct)
        {
            var apiOperation = CreateAuthApiGatewayOperation(ct);

            var value = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
                
            var freshTime = (DateTimeOffset) currentDateTimeProvider.GetNow();

            var metadata = apiOperation.ResponseMetadata;
            // When IsNewer accepts the response, the body is written to storage, or an empty T if
            // there is no body. When it does not, a body that did arrive is returned but not
            // written.
            if (BaseCacheItemProvider<T>.IsNewer(metadata, item))
            {
                value = value ?? new T();
                ItemDao.SaveOrUpdate(item.Id, value);
            }
            else if (value == null)
            {
                // The response is not newer and carried no body, so the value already in storage
                // is returned.
                value = ItemDao.Get(item.Id);
            }
            // Without a body the returned value is the stored one. ETag and Size fall back
            // to the old item when metadata is missing.
            return new BasicCacheItem<T>(item, value)
            {
                LastUpdated = freshTime,
                ETag = metadata?.ETag ?? item.ETag,
                Size = metadata?.ContentSize ?? item.Size,
                LastUsed = freshTime,
            };
        }
        
        public override async Task<ISydenorCacheItem<T>> ResolveAsync(string id, CancellationToken ct)
        {
            // Any other id is rejected by throwing. For example, the category provider accepts
            // only all_avatar_categories.
            if (id != SingleItemId)
            {
                throw new ArgumentNullException($"Id: {id} is not supported");
            }
            var apiOperation = CreateAuthApiGatewayOperation(ct);

            var value = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            // An empty T replaces a missing body so that something is always stored. Without
            // metadata, Add sets Size to 0 and ETag to null.
            return Add(id, value ?? new T(), apiOperation.ResponseMetadata);
        }
        
        public override ISydenorCacheItem<T> Update(T newValue, ISydenorCacheItem oldCacheItem)
        {
            var now = currentDateTimeProvider.GetNow();
            // Storage is written before the item is built. Only the two timestamps are set here,
            // and ETag and Size are left as the item constructor gives them.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);
            
            return new BasicCacheItem<T>(oldCacheItem, newValue)
            {
                LastUpdated = (DateTimeOffset)now,
                LastUsed = (DateTimeOffset)now,
            };
        }

        public override ISydenorCacheItem<T> Add(string id, T newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            ItemDao.SaveOrUpdate(id, newValue);
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();

            // New settings share one timestamp for creation, update and last use, and take
            // lifetime and validity from the cache setup defaults.
            var item = new SydenorCacheItemSettings
            {
                Id = id,
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                Size = apiMetadata?.ContentSize ?? 0,
                ETag = apiMetadata?.ETag
            };
            return new BasicCacheItem<T>(item, newValue);
        }
    }
}
