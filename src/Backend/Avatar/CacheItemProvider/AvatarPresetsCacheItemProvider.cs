/*
 * Caches the full avatar preset list in file storage under one fixed id, fetched on the
 * service-request queue. ResolveAsync checks the id, fetches the list and passes it to Add, which
 * writes it through ItemDao and builds settings from the default lifetimes and the response ETag
 * and size. Refresh fetches again and writes only when IsNewer accepts the metadata. Load reads
 * the stored copy back, Update overwrites it, and the injected provider stamps every time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class AvatarPresetsCacheItemProvider : BaseFileStorageCacheItemProvider<AllAvatarPresetsData>
    {
        /// <summary>
        /// This is the only id that ResolveAsync and Load accept; ResolveAsync throws for any other
        /// id, and Load returns null.
        /// </summary>
        internal const string AllAvatarPresetId = "all_user_avatar_presets";

        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public AvatarPresetsCacheItemProvider(HttpRequestManager httpRequestManager,
                                              ICurrentDateTimeProvider currentDateTimeProvider,
                                              SydenorCacheSetup setup) : base(setup)
        {
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.httpRequestManager = httpRequestManager;
        }

        public override async Task<ISydenorCacheItem<AllAvatarPresetsData>> ResolveAsync(string id, CancellationToken ct)
        {
            // A null or empty id also fails the equality test, so every id except the constant is
            // rejected before any request is sent.
            if (string.IsNullOrEmpty(id) || id != AllAvatarPresetId)
            {
                throw new ArgumentException($"Id: {id} is not supported");
            }

            var apiOperation = new GetAvatarPresetsApiOperation(ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            // A null response body is cached as an empty AllAvatarPresetsData rather than null.
            return Add(id, result ?? new AllAvatarPresetsData(), apiOperation.ResponseMetadata);
        }

        public override async Task<ISydenorCacheItem<AllAvatarPresetsData>> Refresh(ISydenorCacheItem<AllAvatarPresetsData> item, CancellationToken ct)
        {
            var apiOperation = new GetAvatarPresetsApiOperation(ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            var metadata = apiOperation.ResponseMetadata;
            // The stored file is replaced only when the server's metadata shows newer content, but
            // the returned item always carries this response's result, or, when the response has
            // none, what is stored.
            var isNewer = IsNewer(metadata, item);
            // Example: a null body with newer metadata stores and returns an empty
            // AllAvatarPresetsData. A null body with older metadata returns the stored copy and
            // writes nothing.
            result = result ?? (isNewer ? new AllAvatarPresetsData() : ItemDao.Get(item.Id));
            if (isNewer)
            {
                ItemDao.SaveOrUpdate(item.Id, result);
            }

            // ETag and Size keep the old item's values when the response carried no metadata.
            return new AllAvatarPresetsCacheItem(item, result)
            {
                LastUpdated = now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = now,
                Size = metadata?.ContentSize ?? item.Size
            };
        }

        public override ISydenorCacheItem<AllAvatarPresetsData> Load(ISydenorCacheItem itemDef)
        {
            // Null definitions, other ids and ids with nothing stored all return null, which
            // callers treat as a cache miss.
            if (string.IsNullOrEmpty(itemDef?.Id) || itemDef.Id != AllAvatarPresetId || !ItemDao.Exists(itemDef.Id))
            {
                return null;
            }

            var cacheData = ItemDao.Get(itemDef.Id);
            return new AllAvatarPresetsCacheItem(itemDef, cacheData);
        }

        public override ISydenorCacheItem<AllAvatarPresetsData> Update(AllAvatarPresetsData newValue,
                                                                     ISydenorCacheItem oldCacheItem)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            // Writes without any check; the returned item is built from the old one with only
            // LastUpdated and LastUsed stamped.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);

            return new AllAvatarPresetsCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<AllAvatarPresetsData> Add(string id, AllAvatarPresetsData newValue,
                                                                  ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            // Add does not check the id itself, so a direct caller can store data under any id.
            ItemDao.SaveOrUpdate(id, newValue);

            // Without metadata the size is 0 and the ETag is null.
            var newItem = new SydenorCacheItemSettings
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

            return new AllAvatarPresetsCacheItem(newItem, newValue);
        }
    }
}
