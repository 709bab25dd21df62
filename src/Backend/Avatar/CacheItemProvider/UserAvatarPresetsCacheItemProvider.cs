/*
 * Caches the current user's avatar presets in file storage under one fixed id, fetched on the
 * service-request queue. ResolveAsync checks the id, fetches the presets and passes them to Add,
 * which writes through ItemDao and builds settings from the default lifetimes and the response
 * ETag and size. Refresh fetches again and rewrites storage only when IsNewer accepts the
 * metadata. Load and Update read or overwrite the stored copy, and the injected provider supplies
 * the time.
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
    public class UserAvatarPresetsCacheItemProvider : BaseFileStorageCacheItemProvider<UserAvatarPresetsData>
    {
        /// <summary>
        /// This is the only id that ResolveAsync and Load accept; other ids throw in ResolveAsync
        /// and return null from Load.
        /// </summary>
        internal const string UserAvatarPresetId = "user_avatar_presets";
        
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public UserAvatarPresetsCacheItemProvider(HttpRequestManager httpRequestManager,
                                                  ICurrentDateTimeProvider currentDateTimeProvider,
                                                  SydenorCacheSetup setup) : base(setup)
        {
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.httpRequestManager = httpRequestManager;
        }
        public override async Task<ISydenorCacheItem<UserAvatarPresetsData>> ResolveAsync(string id, CancellationToken ct)
        {
            // Null, empty and any other id are rejected before a request is made, so no network
            // call is wasted on a bad id.
            if (string.IsNullOrEmpty(id) || id != UserAvatarPresetId)
                throw new ArgumentException($"Id: {id} is not supported");

            var apiOperation = new GetUserAvatarPresetsApiOperation(ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            // A null response body is cached as an empty UserAvatarPresetsData rather than null.
            return Add(id, result ?? new UserAvatarPresetsData(), apiOperation.ResponseMetadata);
        }

        public override async Task<ISydenorCacheItem<UserAvatarPresetsData>> Refresh(ISydenorCacheItem<UserAvatarPresetsData> item, CancellationToken ct)
        {
            var apiOperation = new GetUserAvatarPresetsApiOperation(ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            var metadata = apiOperation.ResponseMetadata;
            // The file is rewritten only when the response metadata is newer; the returned item
            // still carries this response's result, or, when the response has none, what is stored.
            var isNewer = IsNewer(metadata, item);
            // Example: a null body with newer metadata saves and returns an empty
            // UserAvatarPresetsData. A null body with older metadata returns the stored copy and
            // writes nothing.
            result = result ?? (isNewer ? new UserAvatarPresetsData() : ItemDao.Get(item.Id));
            if (isNewer)
            {
                ItemDao.SaveOrUpdate(item.Id,result);
            }

            // ETag and Size fall back to the old item's values when no metadata came back.
            return new UserAvatarPresetsCacheItem(item, result)
            {
                LastUpdated = now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = now,
                Size = metadata?.ContentSize ?? item.Size
            };
        }

        public override ISydenorCacheItem<UserAvatarPresetsData> Load(ISydenorCacheItem itemDef)
        {
            // Null definitions, other ids and ids with nothing stored return null as a cache miss.
            if (string.IsNullOrEmpty(itemDef?.Id) || itemDef.Id != UserAvatarPresetId || !ItemDao.Exists(itemDef.Id))
            {
                return null;
            }

            var cacheData = ItemDao.Get(itemDef.Id);
            return new UserAvatarPresetsCacheItem(itemDef, cacheData);
        }

        public override ISydenorCacheItem<UserAvatarPresetsData> Update(UserAvatarPresetsData newValue,
                                                                      ISydenorCacheItem oldCacheItem)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            // Writes without any check; only LastUpdated and LastUsed are stamped on the item
            // built from the old one.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);

            return new UserAvatarPresetsCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<UserAvatarPresetsData> Add(string id, UserAvatarPresetsData newValue,
                                                                   ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            // The id is written as given, since Add does not check it against the fixed id.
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

            return new UserAvatarPresetsCacheItem(newItem, newValue);
        }
    }
}
