/*
 * Caches the full gender list from the auth API gateway in file storage. It follows the same
 * fetch, compare and store flow as the category base, but wraps every returned item in
 * AvatarGenderCacheItem. ResolveAsync fetches and passes the result to Add. Refresh fetches again
 * and writes only when the response metadata is newer. Load reads a stored value back, and Update
 * writes a given value. Unlike the category base, ResolveAsync accepts any id and stores the list
 * under it.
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
    public class AvatarGenderCacheItemProvider : BaseFileStorageCacheItemProvider<AllAvatarGendersData>
    {
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        
        public AvatarGenderCacheItemProvider(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(setup)
        {
            this.httpRequestManager = httpRequestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;
            
        }
        
        /// <summary>
        /// There is no id check, so two different ids each trigger a fetch and each store their own
        /// copy of the same list.
        /// </summary>
        public override async Task<ISydenorCacheItem<AllAvatarGendersData>> ResolveAsync(string id, CancellationToken ct)
        {
            var apiOperation = new GetAllGendersApiOperation(ct);

            var value = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            // A missing body is stored as an empty AllAvatarGendersData instead of null.
            return Add(id, value ?? new AllAvatarGendersData(), apiOperation.ResponseMetadata);
        }
        
        public override async Task<ISydenorCacheItem<AllAvatarGendersData>> Refresh(ISydenorCacheItem<AllAvatarGendersData> item, CancellationToken ct)
        {
            var apiOperation = new GetAllGendersApiOperation(ct);
            var value = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            
            // The time is read after the response arrives, so LastUpdated and LastUsed mark when
            // the refresh finished.
            var freshTime = (DateTimeOffset) currentDateTimeProvider.GetNow();

            var metadata = apiOperation.ResponseMetadata;
            // Storage is overwritten only when IsNewer accepts the metadata. A body that comes
            // with metadata that is not newer is returned without being written.
            if (BaseCacheItemProvider<AllAvatarGendersData>.IsNewer(metadata, item))
            {
                value = value ?? new AllAvatarGendersData();
                ItemDao.SaveOrUpdate(item.Id, value);
            }
            else if (value == null)
            {
                // The response is not newer and had no body, so the stored list is returned.
                value = ItemDao.Get(item.Id);
            }
            // The returned item carries the stored value when the response had none; ETag and Size
            // fall back to the old item.
            return new AvatarGenderCacheItem(item, value)
            {
                LastUpdated = freshTime,
                ETag = metadata?.ETag ?? item.ETag,
                Size = metadata?.ContentSize ?? item.Size,
                LastUsed = freshTime,
            };
        }

        public override ISydenorCacheItem<AllAvatarGendersData> Load(ISydenorCacheItem itemDef)
        {
            // Returns null when the definition is null, has an empty id, or has nothing stored
            // under it.
            if (itemDef == null || string.IsNullOrEmpty(itemDef.Id) || !ItemDao.Exists(itemDef.Id)) return null;

            var value = ItemDao.Get(itemDef.Id);
            return new AvatarGenderCacheItem(itemDef, value);
        }
        
        public override ISydenorCacheItem<AllAvatarGendersData> Update(AllAvatarGendersData newValue, ISydenorCacheItem oldCacheItem)
        {
            var now = currentDateTimeProvider.GetNow();
            // The caller's value goes to storage as is. Only LastUpdated and LastUsed are set on
            // the returned item.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);
            
            return new AvatarGenderCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = (DateTimeOffset)now,
                LastUsed = (DateTimeOffset)now,
            };
        }

        public override ISydenorCacheItem<AllAvatarGendersData> Add(string id, AllAvatarGendersData newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            ItemDao.SaveOrUpdate(id, newValue);

            // Without metadata, Size becomes 0 and ETag becomes null. For example, Add(id, data)
            // with no third argument stores an item that has no ETag.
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
            return new AvatarGenderCacheItem(item, newValue);
        }
    }
}
