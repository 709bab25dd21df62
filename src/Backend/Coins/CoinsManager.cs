/*
 * Keeps the user's wallet balance in a one-item in-memory cache and publishes CoinsUpdatedMessage
 * on the UI thread whenever AddOrUpdate returns true. The balance is fetched during mandatory-data
 * init, after each successful activity upload, and on an explicit refresh. Charging a part or
 * preset posts a charge and stores the balance returned with it. Failures are logged as warnings
 * and swallowed, so callers get the cached balance, or 0 when the cache cannot supply one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Coins.Api;
using Sydenor.Backend.Coins.Model;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Logging;

namespace Sydenor.Backend.Coins
{
    public class CoinsManager : EventAggregatorSubscriber, ICoinsManager, IUserMandatoryDataLoader, IHandle<ActivityUploadStatusMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private readonly HttpRequestManager requestManager;
        private readonly ISimpleOneItemSydenorCache<int> balanceCache;

        public CoinsManager(HttpRequestManager requestManager) : base(null, true)
        {
            this.requestManager = requestManager;
            
            balanceCache = SydenorCacheFactory.CreateSimpleOneItemStructTypedCache<int>();
        }
        
        /// <summary>
        /// Any exception from reading the cache value is logged and turned into 0, so callers
        /// cannot tell a zero balance from a failed read.
        /// </summary>
        public int GetBalance()
        {
            try
            {
                return balanceCache.Value;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Wallet balance cannot be loaded, cause: " + ex.Message);
                return default;
            }
        }

        /// <summary>
        /// Never throws: a failed request, or a null result whose Amount access throws, is logged
        /// and the cached balance is returned instead.
        /// </summary>
        public async Task<int> RefreshBalanceAsync(CancellationToken ct = default)
        {
            try
            {
                var apiOperation = new GetBalanceApiGatewayOperation(ct);
                var result = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);
                
                UpdateBalance(result.Amount);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Wallet balance cannot be refreshed, cause: " + ex.Message);
            }

            // Reading back through GetBalance makes success and failure return the same way.
            return GetBalance();
        }

        public Task<(int, Exception)> ChargePartAsync(string id) => ChargeAsync(id, ChargeRequestResourceType.Part);
        
        public Task<(int, Exception)> ChargePresetAsync(string id) => ChargeAsync(id, ChargeRequestResourceType.Preset);

        /// <summary>
        /// On success returns the new balance with a null exception; on failure returns the cached
        /// balance with the caught exception, leaving the caller to decide how to report it.
        /// </summary>
        private async Task<(int, Exception)> ChargeAsync(string resourceId, ChargeRequestResourceType resourceType)
        {
            try
            {
                var data = new ChargeRequestData {ResourceId = resourceId, ResourceType = resourceType};
                var apiOperation = new PostChargeApiGatewayOperation(data);
                var result = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);
                
                // Storing the balance from the charge reply lets a later GetBalance see it without
                // another request.
                UpdateBalance(result.BalanceResult.Amount);

                return (result.BalanceResult.Amount, null);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Purchase [{Id}, {Resource}] cannot be processed, cause: {Error}", resourceId, resourceType, ex.Message);
                return (GetBalance(), ex);
            }
        }

        private void UpdateBalance(int newValue)
        {
            // Subscribers are notified only when AddOrUpdate returns true.
            if (balanceCache.AddOrUpdate(newValue))
            {
                PublishCoinsUpdate(newValue);
            }
        }
        
        #region IUserMandatoryDataLoader

        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            // RefreshBalanceAsync swallows its own failures, so init always reports true, even
            // when the balance could not be loaded.
            await RefreshBalanceAsync(ct);
            
            return true;
        }

        public bool MandatoryDataReady => true;

        #endregion
        
        private void PublishCoinsUpdate(int newValue)
        {
            messenger.PublishOnUIThread(new CoinsUpdatedMessage(newValue));
        }
        
        #region IHandle<ActivityUploadStatusMessage>

        /// <summary>
        /// Only the Success state triggers a refresh; the refresh catches its own exceptions, so
        /// nothing escapes this async void handler.
        /// </summary>
        public async void Handle(ActivityUploadStatusMessage message)
        {
            if (message.State == ActivityUploadState.Success)
                await RefreshBalanceAsync();
        }

        #endregion
    }
}
