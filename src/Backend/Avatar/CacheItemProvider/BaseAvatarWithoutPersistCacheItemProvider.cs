/*
 * Builds cache items for avatar data of type T without writing anything to storage here.
 * Subclasses supply the request for an id through CreateLoadingOperation; this base sends it on
 * the service-request queue and wraps the result in a BasicCacheItem. ResolveAsync and Refresh
 * both fetch, while Add and Update only build settings and timestamps from the injected provider.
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
    /// The new() constraint lets ResolveAsync fall back to an empty T when the response body is
    /// null.
    /// </summary>
    public abstract class BaseAvatarWithoutPersistCacheItemProvider<T> : BaseCacheItemNotPersistedItemProvider<T>
        where T : new()
    {
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public BaseAvatarWithoutPersistCacheItemProvider(HttpRequestManager httpRequestManager,
                                                         ICurrentDateTimeProvider currentDateTimeProvider,
                                                         SydenorCacheSetup setup) : base(setup)
        {
            this.httpRequestManager = httpRequestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;
        }

        public override async Task<ISydenorCacheItem<T>> ResolveAsync(string id,
                                                                    CancellationToken ct)
        {
            if (string.IsNullOrEmpty(id))
            {
                // A null or empty id throws ArgumentNullException, and this message is passed
                // where that type expects a parameter name.
                throw new ArgumentNullException($"Id: {id} is not supported");
            }

            var apiOperation = CreateLoadingOperation(id, ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            return Add(id, result != null ? result : new T(), apiOperation.ResponseMetadata);
        }

        /// <summary>
        /// Implementations build the request for the given id. It is called once per resolve and
        /// once per refresh, with the token that cancels it.
        /// </summary>
        protected abstract BaseAuthApiGatewayOperation<T> CreateLoadingOperation(string id, CancellationToken ct);

        public override async Task<ISydenorCacheItem<T>> Refresh(ISydenorCacheItem<T> item, CancellationToken ct)
        {
            var apiOperation = CreateLoadingOperation(item.Id, ct);

            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            var metadata = apiOperation.ResponseMetadata;

            // Refresh does not fall back to an empty T, so a null body gives an item whose value
            // is null. ETag and Size keep the old values when metadata is missing.
            return new BasicCacheItem<T>(item, result)
            {
                LastUpdated = now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = now,
                Size = metadata?.ContentSize ?? item.Size
            };
        }

        /// <summary>
        /// Only builds a new item from the old one with fresh LastUpdated and LastUsed stamps;
        /// nothing is stored.
        /// </summary>
        public override ISydenorCacheItem<T> Update(T newValue, ISydenorCacheItem oldCacheItem)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();

            return new BasicCacheItem<T>(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<T> Add(string id, T newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();

            // Without metadata the ETag is null and the size is 0.
            var newItem = new SydenorCacheItemSettings
            {
                Id = id,
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                ETag = apiMetadata?.ETag, 
                Size = apiMetadata?.ContentSize ?? 0
            };

            return new BasicCacheItem<T>(newItem, newValue);
        }
    }
}
