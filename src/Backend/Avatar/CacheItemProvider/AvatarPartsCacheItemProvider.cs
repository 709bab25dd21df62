/*
 * Caches the single all-parts document in file storage, fetching it from /avatars/parts on the
 * service-request queue. ResolveAsync fetches and hands the result to Add, which checks the id,
 * writes the data through ItemDao and builds item settings from the default lifetimes and the
 * response ETag and size. Refresh fetches again and rewrites the stored copy only when IsNewer
 * accepts the response metadata. Load and Update read or overwrite that copy, and the injected
 * provider supplies every timestamp.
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
    public class AvatarPartsCacheItemProvider : BaseFileStorageCacheItemProvider<AllAvatarPartsData>
    {
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public AvatarPartsCacheItemProvider(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup)
            : base(setup)
        {
            this.httpRequestManager = httpRequestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;
        }

        /// <summary>
        /// ResolveAsync does not check the id itself; Add does that after the request has already
        /// been sent.
        /// </summary>
        public override async Task<ISydenorCacheItem<AllAvatarPartsData>> ResolveAsync(string id, CancellationToken ct)
        {
            var apiOperation = new GetAllAvatarPartsApiOperation(ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests)
                                           .ConfigureAwait(false);
            // A null response body is cached as an empty AllAvatarPartsData instead of null.
            return Add(id, result ?? new AllAvatarPartsData(), apiOperation.ResponseMetadata);
        }

        /// <summary>
        /// Only "all_parts_id" is accepted, and any other value, null included, throws
        /// ArgumentException. This means Add never stores data under another id.
        /// </summary>
        private static string CheckId(string id)
        {
            if (id != "all_parts_id")
                throw new ArgumentException($"Id: {id} is not supported");
            return id;
        }

        public override async Task<ISydenorCacheItem<AllAvatarPartsData>> Refresh(ISydenorCacheItem<AllAvatarPartsData> item, CancellationToken ct)
        {
            var apiOperation = new GetAllAvatarPartsApiOperation(ct);
            var result = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);

            var now = (DateTimeOffset) currentDateTimeProvider.GetNow();
            var metadata = apiOperation.ResponseMetadata;
            // With newer metadata, a null body is stored as an empty document. Otherwise nothing
            // is written, and a null body is replaced by the stored copy.
            if (IsNewer(metadata, item))
            {
                result = result ?? new AllAvatarPartsData();
                ItemDao.SaveOrUpdate(item.Id, result);
            }
            else if (result == null)
            {
                result = ItemDao.Get(item.Id);
            }

            // The returned item carries the fresh result, or the stored one when the response
            // had none, and falls back to the old ETag and size when the response has no metadata.
            return new PartDetailCacheItem(item, result)
            {
                LastUpdated = now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = now,
                Size = metadata?.ContentSize ?? item.Size
            };
        }

        public override ISydenorCacheItem<AllAvatarPartsData> Load(ISydenorCacheItem itemDef)
        {
            // Null is the cache-miss signal, returned for a null definition or when nothing is
            // stored under its id. The id is not checked against "all_parts_id" here.
            if ((itemDef == null) || !ItemDao.Exists(itemDef.Id))
                return null;

            var cacheData = ItemDao.Get(itemDef.Id);
            return new PartDetailCacheItem(itemDef, cacheData);
        }

        /// <summary>
        /// Overwrites the stored copy without any check and sets only LastUpdated and LastUsed on
        /// the returned item; ETag and Size are not set here.
        /// </summary>
        public override ISydenorCacheItem<AllAvatarPartsData> Update(AllAvatarPartsData newValue, ISydenorCacheItem oldCacheItem)
        {
            var now = (DateTimeOffset) currentDateTimeProvider.GetNow();
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);

            return new PartDetailCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<AllAvatarPartsData> Add(string id, AllAvatarPartsData newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            // The id is checked before anything is written, so an unsupported id throws and leaves
            // storage untouched.
            var newId = CheckId(id);
            ItemDao.SaveOrUpdate(newId, newValue);
            var now = (DateTimeOffset) currentDateTimeProvider.GetNow();

            var newItem = new SydenorCacheItemSettings
            {
                Id = newId,
                CreatedAt = now,
                LastUpdated = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                ETag = apiMetadata?.ETag, 
                Size = apiMetadata?.ContentSize ?? 0,
                LastUsed = now
            };

            return new PartDetailCacheItem(newItem, newValue);
        }
    }
}
