/*
 * Caches one avatar setup per requested id in file storage, fetched on the service-request queue.
 * Unlike the preset providers, it accepts any id. ResolveAsync passes the fetched setup to Add,
 * which writes it through ItemDao and builds settings from the default lifetimes and the response
 * ETag and size. Refresh fetches again for the item's id and rewrites storage only when IsNewer
 * accepts the metadata, while Load and Update read or overwrite the stored copy.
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
    public class UserAvatarSetupCacheItemProvider : BaseFileStorageCacheItemProvider<UserAvatarSetup>
    {
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public UserAvatarSetupCacheItemProvider(HttpRequestManager httpRequestManager,
                                                ICurrentDateTimeProvider currentDateTimeProvider,
                                                SydenorCacheSetup setup) : base(setup)
        {
            this.httpRequestManager = httpRequestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;
        }

        public override async Task<ISydenorCacheItem<UserAvatarSetup>> ResolveAsync(string id, CancellationToken ct)
        {
            // The id goes to the request as given, with no check before sending.
            var apiOperation = new GetUserAvatarSetupApiOperation(id, ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            // A null body is stored as an empty UserAvatarSetup under that id.
            return Add(id, result ?? new UserAvatarSetup(), apiOperation.ResponseMetadata);
        }

        public override async Task<ISydenorCacheItem<UserAvatarSetup>> Refresh(ISydenorCacheItem<UserAvatarSetup> item, CancellationToken ct)
        {
            // The refetch uses the item's own id, so each cached setup refreshes on its own.
            var apiOperation = new GetUserAvatarSetupApiOperation(item.Id, ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            var metadata = apiOperation.ResponseMetadata;
            // The stored copy is replaced only when the response metadata is newer; the returned
            // item carries the new result, or, when the response has none, what is stored.
            var isNewer = IsNewer(metadata, item);
            // Example: newer metadata with a null body stores an empty setup over the previous one
            // on disk. Older metadata with a null body returns the stored setup.
            result = result ?? (isNewer ? new UserAvatarSetup() : ItemDao.Get(item.Id));
            if (isNewer)
            {
                ItemDao.SaveOrUpdate(item.Id, result);
            }

            // ETag and Size keep the old item's values when the response has no metadata.
            return new UserAvatarSetupCacheItem(item, result)
            {
                LastUpdated = now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = now,
                Size = metadata?.ContentSize ?? item.Size
            };
        }

        public override ISydenorCacheItem<UserAvatarSetup> Load(ISydenorCacheItem itemDef)
        {
            // Null definitions, empty ids and ids with nothing stored return null, the cache-miss
            // signal.
            if (itemDef == null || string.IsNullOrEmpty(itemDef.Id) || !ItemDao.Exists(itemDef.Id))
                return null;

            var cacheData = ItemDao.Get(itemDef.Id);
            return new UserAvatarSetupCacheItem(itemDef, cacheData);
        }

        public override ISydenorCacheItem<UserAvatarSetup> Update(UserAvatarSetup newValue,
                                                                      ISydenorCacheItem oldCacheItem)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            // Overwrites the stored setup without any check and stamps only LastUpdated and
            // LastUsed.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);

            return new UserAvatarSetupCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<UserAvatarSetup> Add(string id, UserAvatarSetup newValue,
                                                                   ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            // Writes under whatever id is given; no id check happens here.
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

            return new UserAvatarSetupCacheItem(newItem, newValue);
        }
    }
}
