/*
 * File-backed cache provider for a single item, the full personal record list stored under
 * AllPersonalRecordsId. ResolveAsync fetches from the API and stores the result through Add.
 * Refresh fetches again and rewrites storage only when IsNewer accepts the response. Load reads
 * stored data without a request, and Update writes a locally changed list. Every storage write
 * raises OnCacheChanged with the written array, and timestamps come from the injected date-time
 * provider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.PersonalRecords.Api;
using Sydenor.Backend.PersonalRecords.Model.DataContainer;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.PersonalRecords.Cache
{
    public class PersonalRecordsCacheItemProvider : BaseFileStorageCacheItemProvider<PersonalRecordData[]>
    {
        private readonly HttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        /// <summary>
        /// The only id this provider serves: Load returns null and ResolveAsync throws for any
        /// other.
        /// </summary>
        internal const string AllPersonalRecordsId = "all_personal_records";

        /// <summary>
        /// Raised after each storage write with the array written. Add and Refresh replace null
        /// with an empty array, while Update passes newValue as given.
        /// </summary>
        public event EventHandler<PersonalRecordData[]> OnCacheChanged;

        public PersonalRecordsCacheItemProvider(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup)
            : base(setup)
        {
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.httpRequestManager = httpRequestManager;
        }

        public override async Task<ISydenorCacheItem<PersonalRecordData[]>> ResolveAsync(string id, CancellationToken ct)
        {
            // Null, empty and foreign ids are all rejected before any request is made.
            if (string.IsNullOrEmpty(id) || id != AllPersonalRecordsId)
            {
                throw new ArgumentException($"Id: {id} is not supported");
            }

            var apiOperation = new PersonalRecordsApiGatewayOperation(ct);
            var allPersonalRecords = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            // Add persists the list and notifies listeners, and the response metadata supplies the
            // new item's size and ETag.
            return Add(id, allPersonalRecords, apiOperation.ResponseMetadata);
        }

        public override async Task<ISydenorCacheItem<PersonalRecordData[]>> Refresh(ISydenorCacheItem<PersonalRecordData[]> item, CancellationToken ct)
        {
            var apiOperation = new PersonalRecordsApiGatewayOperation(ct);
            var remotePersonalRecords = await apiOperation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var now = (DateTimeOffset) currentDateTimeProvider.GetNow();

            var metadata = apiOperation.ResponseMetadata;
            // Storage and listeners are touched only when IsNewer accepts the response; otherwise
            // the stored file stays unchanged.
            if (IsNewer(metadata, item))
            {
                var prData = remotePersonalRecords ?? Array.Empty<PersonalRecordData>();
                ItemDao.SaveOrUpdate(item.Id, prData);
                OnCacheChanged?.Invoke(this, prData);
            }

            // The returned item carries the fetched array in both branches, even when storage was
            // not rewritten. Without metadata the previous ETag and Size are kept, and LastUpdated
            // and LastUsed move to now.
            return new PersonalRecordsCacheItem(item, remotePersonalRecords)
            {
                LastUpdated = now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = now,
                Size = metadata?.ContentSize ?? item.Size
            };
        }

        public override ISydenorCacheItem<PersonalRecordData[]> Load(ISydenorCacheItem itemDef)
        {
            // A missing or foreign id, or an id with nothing stored, returns null without reading
            // storage.
            if (string.IsNullOrEmpty(itemDef?.Id) ||
                itemDef.Id != AllPersonalRecordsId ||
                !ItemDao.Exists(itemDef.Id))
            {
                return null;
            }

            return new PersonalRecordsCacheItem(itemDef, ItemDao.Get(itemDef.Id));
        }

        /// <summary>
        /// Writes newValue under the old item's id with no null replacement, then notifies
        /// listeners and stamps LastUpdated and LastUsed with now.
        /// </summary>
        public override ISydenorCacheItem<PersonalRecordData[]> Update(PersonalRecordData[] newValue, ISydenorCacheItem oldCacheItem)
        {
            var now = (DateTimeOffset) currentDateTimeProvider.GetNow();
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);
            OnCacheChanged?.Invoke(this, newValue);

            return new PersonalRecordsCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<PersonalRecordData[]> Add(string id, PersonalRecordData[] newValue,
            ApiOperationResponseMetadata apiMetadata = default)
        {
            var now = (DateTimeOffset) currentDateTimeProvider.GetNow();
            var prData = newValue ?? Array.Empty<PersonalRecordData>();
            // The data is always stored under AllPersonalRecordsId whatever id was passed, so
            // storage and the settings Id below agree.
            ItemDao.SaveOrUpdate(AllPersonalRecordsId, prData);
            OnCacheChanged?.Invoke(this, prData);

            // Without metadata, Size stays 0 and ETag null. LifeTime and ValidityTime come from
            // the cache setup defaults.
            var settings = new SydenorCacheItemSettings
            {
                Id = AllPersonalRecordsId,
                Size = apiMetadata?.ContentSize ?? default,
                CreatedAt = now,
                LastUpdated = now,
                ETag = apiMetadata?.ETag,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime
            };

            // The item holds newValue as given, so it can be null while storage holds an empty
            // array.
            return new PersonalRecordsCacheItem(settings, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }
    }
}
