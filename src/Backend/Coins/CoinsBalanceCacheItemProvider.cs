/*
 * Builds and refreshes cache items that hold the wallet balance as an int, fetching it from the
 * balance endpoint through the shared request manager. ResolveAsync loads a first value and wraps
 * it through Add. Refresh reloads the value, raises BalanceChanged when the amount differs from
 * the cached one, and returns a new item built from the old one. Update replaces the value locally
 * without any request. All timestamps come from the injected date-time provider, and lifetimes
 * come from the cache setup handed to the base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Coins.Api;
using Sydenor.Backend.Coins.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;

namespace Sydenor.Backend.Coins
{
    public class CoinsBalanceCacheItemProvider : BaseCacheItemNotPersistedItemProvider<int>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private readonly HttpRequestManager requestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        
        /// <summary>
        /// Raised only from Refresh, and only when the fetched amount differs from the cached
        /// value; Add and Update never raise it.
        /// </summary>
        public event EventHandler<CoinsBalanceChangedEventArgs> BalanceChanged;
        
        public CoinsBalanceCacheItemProvider(HttpRequestManager requestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(setup)
        {
            this.requestManager = requestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;
        }
        
        public override async Task<ISydenorCacheItem<int>> ResolveAsync(string id, CancellationToken ct)
        {
            var apiOperation = new GetBalanceApiGatewayOperation();
            
            var result = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);

            Log.Debug("Wallet balance was loaded: {Balance}", result?.Amount);
            
            // A null response is stored as a balance of 0 rather than failing; the response
            // metadata supplies the item's size and ETag.
            return Add(id, result?.Amount ?? default, apiOperation.ResponseMetadata);
        }

        public override async Task<ISydenorCacheItem<int>> Refresh(ISydenorCacheItem<int> item, CancellationToken ct)
        {
            var apiOperation = new GetBalanceApiGatewayOperation();
            
            var result = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);
            var now = ((DateTimeOffset)currentDateTimeProvider.GetNow());
            var metaData = apiOperation.ResponseMetadata;

            // Unlike ResolveAsync, a missing response throws here, so no new item is produced and
            // the caller keeps the old one.
            if (result == null)
                throw new ArgumentNullException(nameof(result), "Wallet balance is null");
            
            // Example: cached 120 and server returns 95, so BalanceChanged fires with 95; if both
            // are 120, nothing fires.
            if (item.Get() != result.Amount)
            {
                OnBalanceChanged(result.Amount);
            }

            Log.Debug("Wallet balance was refreshed: {Balance}", result.Amount);

            // ETag and Size fall back to the old item's values when the response carried no
            // metadata; both timestamps share the same now.
            return new BasicCacheItem<int>(item, result.Amount)
            {
                LastUpdated = now,
                ETag = metaData?.ETag ?? item.ETag,
                Size = metaData?.ContentSize ?? item.Size,
                LastUsed = now
            };
        }

        /// <summary>
        /// Local replacement with no request: only LastUpdated and LastUsed are set here, and no
        /// BalanceChanged event is raised even if the value differs.
        /// </summary>
        public override ISydenorCacheItem<int> Update(int newValue, ISydenorCacheItem oldCacheItem)
        {
            var now = ((DateTimeOffset) currentDateTimeProvider.GetNow());

            return new BasicCacheItem<int>(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<int> Add(string id, int newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = ((DateTimeOffset) currentDateTimeProvider.GetNow());

            // CreatedAt, LastUpdated and LastUsed all get the same now; with no metadata, Size is
            // 0 and ETag is null.
            return new BasicCacheItem<int>(new SydenorCacheItemSettings
            {
                Id = id,
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                Size = apiMetadata?.ContentSize ?? default,
                ETag = apiMetadata?.ETag
            }, newValue);
        }
        
        private void OnBalanceChanged(int newValue)
        {
            BalanceChanged?.Invoke(this, new CoinsBalanceChangedEventArgs(newValue));
        }
    }
}
