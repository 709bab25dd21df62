/*
 * Keeps the full list of training plans in file-backed cache storage under one fixed id and
 * fetches it from the training-plans endpoint on the ServiceRequests queue. ResolveAsync does the
 * first fetch and hands the result to Add. Refresh fetches again but writes to storage only when
 * IsNewer judges the response newer than the cached item. Every write through Add, through Update
 * or through a newer Refresh raises OnCacheChanged with the value just stored. All timestamps come
 * from the injected date-time provider.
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
    public class TrainingPlanCacheItemProvider : BaseFileStorageCacheItemProvider<TrainingPlanData[]>
    {
        /// <summary>
        /// This is the only id the provider accepts: ResolveAsync throws for any other id and Load
        /// returns null.
        /// </summary>
        internal const string AllTrainingPlanId = "all_training_plan";
        /// <summary>
        /// Invoked synchronously right after each storage write, carrying the value that was
        /// written.
        /// </summary>
        public event EventHandler<TrainingPlanData[]> OnCacheChanged;
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;


        public TrainingPlanCacheItemProvider(HttpRequestManager httpRequestManager, 
                                            ICurrentDateTimeProvider currentDateTimeProvider, 
                                            SydenorCacheSetup setup) : base(setup)
        {
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.httpRequestManager = httpRequestManager;
        }

        public override async Task<ISydenorCacheItem<TrainingPlanData[]>> ResolveAsync(string id, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(id) || id != AllTrainingPlanId)
            {
                throw new System.ArgumentException($"Id: {id} is not supported");
            }

            // The response metadata, holding the ETag and content size, is passed to Add so the
            // new item records it.
            var apiOperation = new TrainingPlanApiGatewayOperation(ct);
            TrainingPlanData[] apiResponse = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            return Add(id, apiResponse, apiOperation.ResponseMetadata);
        }

        public override async Task<ISydenorCacheItem<TrainingPlanData[]>> Refresh(ISydenorCacheItem<TrainingPlanData[]> item, CancellationToken ct)
        {
            var apiOperation = new TrainingPlanApiGatewayOperation(ct);
            TrainingPlanData[] apiResponse = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var now = currentDateTimeProvider.GetNow();
            
            var metadata = apiOperation.ResponseMetadata;
            // When IsNewer returns false, storage stays untouched and no event fires, yet the
            // returned item still wraps the fresh response.
            if (IsNewer(metadata, item))
            {
                // A null response is stored and broadcast as an empty array.
                var newValue = apiResponse ?? Array.Empty<TrainingPlanData>();
                ItemDao.SaveOrUpdate(item.Id, newValue);
                OnCacheChanged?.Invoke(this, newValue);
            }
            
            // ETag and Size fall back to the old item's values when no metadata came back.
            // LastUpdated becomes now even when nothing was written, and the item wraps
            // apiResponse itself, which may be null.
            return new TrainingPlanCacheItem(item, apiResponse)
            {
                LastUpdated = now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = now,
                Size = metadata?.ContentSize ?? item.Size,
            };
        }

        public override ISydenorCacheItem<TrainingPlanData[]> Load(ISydenorCacheItem itemDef)
        {
            // Returns null instead of throwing when the definition is null, has a different id, or
            // nothing has been stored under it yet.
            if (string.IsNullOrEmpty(itemDef?.Id) || itemDef.Id != AllTrainingPlanId || !ItemDao.Exists(itemDef.Id))
            {
                return null;
            }
            return new TrainingPlanCacheItem(itemDef, ItemDao.Get(itemDef.Id));
        }

        public override ISydenorCacheItem<TrainingPlanData[]> Update(TrainingPlanData[] newValue, ISydenorCacheItem oldCacheItem)
        {
            var now = currentDateTimeProvider.GetNow();
           
            // Writes newValue as given under the old item's id, without the null-to-empty
            // substitution that Add and Refresh apply.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);
            OnCacheChanged?.Invoke(this, newValue);
            
            return new TrainingPlanCacheItem(oldCacheItem, newValue) {LastUpdated = now, LastUsed = now};
        }
        
        public override ISydenorCacheItem<TrainingPlanData[]> Add(string id, TrainingPlanData[] newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = currentDateTimeProvider.GetNow();
            var value = newValue ?? Array.Empty<TrainingPlanData>();
            
            // The storage key is always AllTrainingPlanId, whatever id is passed in.
            ItemDao.SaveOrUpdate(AllTrainingPlanId, value);
            OnCacheChanged?.Invoke(this, value);
           
            var itemDef = new SydenorCacheItemSettings()
            {
                Id = AllTrainingPlanId,
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                Size = apiMetadata?.ContentSize ?? 0,
                ETag = apiMetadata?.ETag
            };

            // Wraps newValue as passed, so the item can hold null while storage holds an empty
            // array.
            return new TrainingPlanCacheItem(itemDef, newValue) {LastUpdated = now, LastUsed = now};
        }
    }
}
