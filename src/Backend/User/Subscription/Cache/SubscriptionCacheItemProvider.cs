/*
 * Provides the member's subscription to the in-memory cache. Resolve and Refresh both fetch from
 * the API for this device's id. Add and Update only wrap a value with timestamps, lifetimes and
 * ETag metadata. All times come from the injected date-time provider, so they can be controlled in
 * tests.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Platform;
using Sydenor.Backend.User.Subscription.Api;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.User.Subscription.Cache
{
    /// <summary>
    /// Fetches the member's subscription for this device from the API and stamps it with the time
    /// of the fetch. Kept in memory only.
    /// </summary>
    public class SubscriptionCacheItemProvider : BaseCacheItemNotPersistedItemProvider<UserSubscriptionData>
    {
        private readonly HttpRequestManager requestManager;
        private readonly ICurrentDateTimeProvider dateTimeProvider;
        private readonly PlatformMethods platformMethods;

        public SubscriptionCacheItemProvider(SydenorCacheSetup setup, HttpRequestManager requestManager,
            ICurrentDateTimeProvider dateTimeProvider, PlatformMethods platformMethods) : base(setup)
        {
            this.requestManager = requestManager;
            this.dateTimeProvider = dateTimeProvider;
            this.platformMethods = platformMethods;
        }

        public override async Task<ISydenorCacheItem<UserSubscriptionData>> ResolveAsync(string id, CancellationToken ct)
        {
            // Every fetch asks for the subscription of the device the app is running on.
            var operation = new GetUserSubscriptionApiGatewayOperation(platformMethods.DeviceId());
            var data = await FetchAsync(operation);
            // The response metadata supplies the new item's ETag and size.
            return Add(id, data, operation.ResponseMetadata);
        }

        public override async Task<ISydenorCacheItem<UserSubscriptionData>> Refresh(ISydenorCacheItem<UserSubscriptionData> item, CancellationToken ct)
        {
            var operation = new GetUserSubscriptionApiGatewayOperation(platformMethods.DeviceId());
            var data = await FetchAsync(operation);
            // The refreshed item starts from the old one's settings and takes the new data, the
            // current time and the latest ETag. A response without metadata leaves the ETag null.
            return new BasicCacheItem<UserSubscriptionData>(item, data)
            {
                LastUpdated = dateTimeProvider.GetNow(),
                LastUsed = dateTimeProvider.GetNow(),
                ETag = operation.ResponseMetadata?.ETag
            };
        }

        public override ISydenorCacheItem<UserSubscriptionData> Update(UserSubscriptionData newValue, ISydenorCacheItem oldCacheItem)
        {
            // One timestamp fills both fields, so LastUpdated and LastUsed are equal; no request
            // is made.
            var now = (DateTimeOffset)dateTimeProvider.GetNow();
            return new BasicCacheItem<UserSubscriptionData>(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<UserSubscriptionData> Add(string id, UserSubscriptionData newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            // Created, updated and used all share one instant. Lifetime and validity come from the
            // cache setup, and size is 0 when there is no metadata.
            var now = (DateTimeOffset)dateTimeProvider.GetNow();
            return new BasicCacheItem<UserSubscriptionData>(new SydenorCacheItemSettings
            {
                Id = id,
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                ETag = apiMetadata?.ETag,
                Size = apiMetadata?.ContentSize ?? 0
            }, newValue);
        }

        /// <summary>
        /// An empty answer counts as no subscription: nothing granted, device not allowed.
        /// </summary>
        private async Task<UserSubscriptionData> FetchAsync(GetUserSubscriptionApiGatewayOperation operation)
        {
            // A null response becomes an empty UserSubscriptionData, so callers always get an
            // object.
            var data = await operation.SendAsync(requestManager, QueueId.ServiceRequests) ?? new UserSubscriptionData();
            // Stamped after the request finishes, so it records when the answer arrived, not when
            // it was asked for.
            data.LastServerUpdateUtc = dateTimeProvider.GetNow();
            return data;
        }
    }
}
