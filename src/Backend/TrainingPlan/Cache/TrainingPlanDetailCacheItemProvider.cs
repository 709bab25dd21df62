/*
 * Caches one training-plan detail per plan id in file-backed storage, with the id string as the
 * cache key. ResolveAsync and Refresh both parse that key to an int and fetch training-plans/{id}
 * on the ServiceRequests queue. ResolveAsync stores every result through Add, while Refresh stores
 * only when IsNewer judges the response newer. Add, Update and a newer Refresh raise
 * OnCacheChanged with the value written. Unlike the list provider, Load accepts any non-empty id
 * that exists in storage.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.TrainingPlan.Api;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.TrainingPlan.Cache
{
    public class TrainingPlanDetailCacheItemProvider : BaseFileStorageCacheItemProvider<TrainingPlanDetailData>
    {
        public event EventHandler<TrainingPlanDetailData> OnCacheChanged;
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;


        public TrainingPlanDetailCacheItemProvider(HttpRequestManager httpRequestManager, 
                                                   ICurrentDateTimeProvider currentDateTimeProvider,
                                                   SydenorCacheSetup setup) : base(setup)
        {
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.httpRequestManager = httpRequestManager;
        }

        public override async Task<ISydenorCacheItem<TrainingPlanDetailData>> ResolveAsync(string id, CancellationToken ct)
        {
            // The id must parse as an int, such as "42"; "abc" or null throws before any request
            // is sent.
            if (!int.TryParse(id, out var parsedId))
            {
                throw new Exception($"Cannot parse id {id} as int in 'TrainingPlanDetailCacheItemProvider.ResolveAsync'.");
            }
            
            var apiOperation = new TrainingPlanDetailApiGatewayOperation(parsedId, ct);
            TrainingPlanDetailData apiResponse = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            // The original string, not the parsed int, becomes the storage key, so "042" and "42"
            // resolve to the same plan but are stored separately.
            return Add(id, apiResponse, apiOperation.ResponseMetadata);
        }

        public override async Task<ISydenorCacheItem<TrainingPlanDetailData>> Refresh(ISydenorCacheItem<TrainingPlanDetailData> item, CancellationToken ct)
        {
            // Refresh applies the same parse rule to the stored item's id.
            if (!int.TryParse(item.Id, out var parsedId))
            {
                throw new Exception($"Cannot parse id {item.Id} as int in 'TrainingPlanDetailCacheItemProvider.Refresh'.");
            }
            
            var apiOperation = new TrainingPlanDetailApiGatewayOperation(parsedId, ct);
            TrainingPlanDetailData apiResponse = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var now = currentDateTimeProvider.GetNow();
            
            var metadata = apiOperation.ResponseMetadata;
            // When IsNewer returns false, nothing is written and no event fires. When it returns
            // true, a null response is written and broadcast as null, unlike in the list provider.
            if (IsNewer(metadata, item))
            {
                ItemDao.SaveOrUpdate(item.Id, apiResponse);
                OnCacheChanged?.Invoke(this, apiResponse);
            }
            
            // ETag and Size keep the old item's values when no metadata came back.
            return new TrainingPlanDetailCacheItem(item, apiResponse)
            {
                LastUpdated = now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = now,
                Size = metadata?.ContentSize ?? item.Size,
            };
        }

        public override ISydenorCacheItem<TrainingPlanDetailData> Load(ISydenorCacheItem itemDef)
        {
            // Any id already in storage is accepted, so Load works for every id that Add or Update
            // has written.
            if (itemDef == null || string.IsNullOrEmpty(itemDef.Id) || !ItemDao.Exists(itemDef.Id))
            {
                return null;
            }
            return new TrainingPlanDetailCacheItem(itemDef, ItemDao.Get(itemDef.Id));
        }

        public override ISydenorCacheItem<TrainingPlanDetailData> Update(TrainingPlanDetailData newValue, ISydenorCacheItem oldCacheItem)
        {
            var now = currentDateTimeProvider.GetNow();
           
            // oldCacheItem must be non-null because its Id is read; newValue is written unchanged,
            // null included.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);
            OnCacheChanged?.Invoke(this, newValue);
            
            return new TrainingPlanDetailCacheItem(oldCacheItem, newValue) {LastUpdated = now, LastUsed = now};
        }
        
        public override ISydenorCacheItem<TrainingPlanDetailData> Add(string id, TrainingPlanDetailData newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            // A null response becomes an empty TrainingPlanDetailData whose TrainingPlan and
            // Blocks are null.
            var value = newValue ?? new TrainingPlanDetailData();
            var now = currentDateTimeProvider.GetNow();
            
            ItemDao.SaveOrUpdate(id, value);
            OnCacheChanged?.Invoke(this, value);
            
            var itemDef = new SydenorCacheItemSettings()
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

            // The returned item wraps the substituted value, so it matches what storage holds.
            return new TrainingPlanDetailCacheItem(itemDef, value);
        }
    }
}
