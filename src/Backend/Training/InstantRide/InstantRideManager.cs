/*
 * Loads instant group rides and per-route live rider counts from the API into two expiring
 * in-memory caches. It also builds ride details from a virtual leader time series downloaded from
 * a CDN plus that leader's user settings. Each cache gets an in-memory loader, an API loader and a
 * sync span; the API loaders store results in the fields the in-memory loaders read back, and they
 * publish refresh messages. The async getters expire the cache before reading, the synchronous
 * getter returns whatever is held, and RefreshAsync reloads only expired entries. Load failures
 * are logged and become null or zero instead of exceptions.
 */
namespace Sydenor.Backend.Training.InstantRide
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Sydenor.Backend.Event;
    using Sydenor.Backend.Http;
    using Sydenor.Backend.Http.RequestManager;
    using global::PeldaRia.Logging;
    using Sydenor.Backend.Refreshing;
    using Sydenor.Backend.Route;
    using Sydenor.Backend.Settings;
    using Sydenor.Backend.Training.Riders.Settings;
    using Sydenor.Backend.User;
    using Sydenor.Backend.Utils;
    using Sydenor.Backend.Utils.Threading;

    using Caliburn.Micro;

    /// <summary>
    /// Manager for instant rides.
    /// </summary>
    public class InstantRideManager : EventAggregatorSubscriber, IRefreshable
    {
        /// <summary>
        /// Create a new instance of manager.
        /// </summary>
        /// <param name="requestManager">Manager of http requests.</param>
        /// <param name="messenger">Helper for event messages.</param>
        public InstantRideManager(HttpRequestManager requestManager, IEventAggregator messenger) : base(messenger, true)
        {
            this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));

            // The ride list cache holds one list. LoadInstantRideFromCache reads the array the API
            // loader last stored, and InstantGroupRideSyncSpan sets the refresh period.
            this.inMemoryInstantGrCache
                = new CacheSyncOne<List<InstantRideInfoData>>(LoadInstantRideFromCache, LoadInstantRideFromApi, InstantGroupRideSyncSpan);

            // Keyed by route id. The value is nullable because the API loader returns null on
            // failure, while the in-memory loader returns 0 for a route it has no count for.
            this.inMemoryLiveRidesCountCache
                = new CacheSync<int, int?>(LoadLiveRidesCountFromCache, LoadLiveRidersCountFromApi, LiveRidesCountSyncSpan);
        }

        /// <summary>
        /// Load up-to-date instant ride data from the API.
        /// </summary>
        /// <returns>Recently parsed instant rides data.</returns>
        public async Task<List<InstantRideInfoData>> GetInstantRidesAsync()
        {
            // Marking the entry expired before GetFreshAsync is what sets this call apart from
            // GetInstantRides, which only reads the held list.
            this.inMemoryInstantGrCache.SetExpired();

            return await this.inMemoryInstantGrCache.GetFreshAsync();
        }

        /// <summary>
        /// Load up-to-date information about riders count.
        /// </summary>
        /// <param name="routeId">Route identificator.</param>
        /// <returns>Instant ride riders count.</returns>
        public async Task<int> GetLiveRidersCountAsync(int routeId, CancellationToken token)
        {
            // Remembered so RefreshAsync keeps refreshing the count of the route most recently
            // asked for.
            this.currentRouteId = routeId;
            this.inMemoryLiveRidesCountCache.SetExpired(routeId);
            var count = await this.inMemoryLiveRidesCountCache.GetFreshAsync(routeId, token);

            // A failed API load yields null, which becomes 0 here, so a failure and an empty route
            // give the same result.
            return count.GetValueOrDefault();
        }

        /// <summary>
        /// Immediately returns instant ride data in-memory cache.
        /// </summary>
        /// <remarks>The returned value could be obsolete.</remarks>
        /// <param name="isExpired">indicates whether data is expired</param>
        /// <returns>Collection of instant rides.</returns>
        public List<InstantRideInfoData> GetInstantRides(out bool isExpired)
        {
            // Neither call here loads anything; the caller decides from isExpired whether to ask
            // for a fresh list.
            isExpired = this.inMemoryInstantGrCache.IsExpired();

            return this.inMemoryInstantGrCache.Get();
        }

        /// <summary>
        /// Load up-to-date information about the first instant ride with given difficulty.
        /// </summary>
        /// <param name="difficulty"> Instant ride type/difficulty </param>
        /// <returns> Next instant ride with given type or null. </returns>
        public async Task<InstantRideInfoData> GetNextInstantRideAsync(InstantRideDifficulty difficulty)
        {
            try
            {
                // The difficulty overload leaves the cache untouched and publishes nothing. If it
                // returns null after a failure, FirstOrDefault throws ArgumentNullException and
                // the catch below returns null. Results are filtered again through GetDifficulty,
                // so asking for Unknown matches rides whose difficulty string is unrecognised.
                var ride = (await LoadInstantRideFromApi(difficulty)).FirstOrDefault(groupRide => (InstantRideInfoDataExtension.GetDifficulty(groupRide) == difficulty));

                if (ride is null)
                {
                    Log.Warn("No next instant ride has been found for type " + difficulty.ToString());
                }

                return ride;
            }
            catch (Exception exception)
            {
                Log.Warn(exception, "Next instant ride rides failed to load for GetNextInstantRideAsync method.");

                return null;
            }
        }

        /// <summary>
        /// Loads instant ride detail from CDN and API.
        /// </summary>
        /// <param name="rideInfo">instant ride info data</param>
        /// <param name="token">cancellation token</param>
        /// <returns>instant ride detail</returns>
        public async Task<InstantRideDetail> GetInstantRideDetail(InstantRideInfoData rideInfo, CancellationToken token)
        {
            if (rideInfo is null)
            {
                throw new ArgumentNullException(nameof(rideInfo));
            }

            // A null or malformed URL, or a failed download, gives null here rather than an
            // exception.
            var data = await GetInstantRideLeaderFromCdn(rideInfo.VirtualLeaderTimeSeriesUrl, token);

            // This runs even when the time series is null, so the leader lookup happens before the
            // null check below discards the result.
            var riderSettings = await GetVirtualLeaderData(rideInfo.LeaderId, data, token);            

            // A detail is built only when the time series arrived; missing leader user data does
            // not prevent it, because the defaults are used.
            return data is null
                ? null
                : new InstantRideDetail(rideInfo, riderSettings);
        }

        /// <summary>
        /// Reachable only through IRefreshable. Each cache reloads only when it reports expiry, and
        /// the live count only for currentRouteId, which stays 0 until GetLiveRidersCountAsync has
        /// been called.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            if (this.inMemoryInstantGrCache.IsExpired())
            {
                await this.inMemoryInstantGrCache.GetFreshAsync();
            }

            if (this.inMemoryLiveRidesCountCache.IsExpired(currentRouteId))
            {
                await this.inMemoryLiveRidesCountCache.GetFreshAsync(currentRouteId, CancellationToken.None);
            }
        }

        /// <summary>
        /// Starts from default leader settings built from the time series and overlays the leader's
        /// user data when it could be loaded; otherwise the defaults are returned unchanged.
        /// </summary>
        private async Task<VirtualRiderSettings> GetVirtualLeaderData(int leaderId, Dictionary<SydenorAttribute, List<double>> timeSeries, CancellationToken token)
        {
            var leaderSettings = VirtualRiderSettings.DefaultVirtualLeaderSettings(timeSeries);

            var userData = await GetInstantRideLeaderSettings(leaderId, token);

            if (userData != null)
            {            
                leaderSettings.UpdateWithUserData(userData, true);
            }

            return leaderSettings;
        }

        private List<InstantRideInfoData> LoadInstantRideFromCache()
        {
            // Returns a new list over the array stored by the last full API load, so callers get
            // their own list while sharing the ride objects.
            return this.instantGroupRides.ToList();
        }

        private int? LoadLiveRidesCountFromCache(int routeId)
        {
            // A route with no stored count gives 0, not null.
            return this.liveRidersCount.TryGetValue(routeId, out var count) ? count : 0;
        }

        private async Task<List<InstantRideInfoData>> LoadInstantRideFromApi()
        {
            // Passing null selects the full load. It is the only path that replaces the stored
            // array, moves the cache expiry and publishes InstantRidesRefreshedMessage.
            return await this.LoadInstantRideFromApi(null);
        }

        private async Task<List<InstantRideInfoData>> LoadInstantRideFromApi(InstantRideDifficulty? instantRideDifficulty)
        {
            try
            {
                var op = new InstantRidesGatewayOperation(instantRideDifficulty, CancellationToken.None);
                // Because of ConfigureAwait(false), the code below, including publishing the
                // message, may run outside the caller's synchronization context.
                var groupRides = await op.SendAsync(this.requestManager, QueueId.ServiceRequests).ConfigureAwait(continueOnCapturedContext: false);

                // A load for one difficulty is returned without updating the cache or notifying subscribers.
                if (instantRideDifficulty.HasValue)
                {
                    return groupRides.ToList();
                }

                // Stored as the array LoadInstantRideFromCache copies from.
                this.instantGroupRides = groupRides;

                var result = groupRides.ToList();

                // The ride that finishes earliest decides when the list next expires. Example:
                // with rides finishing at 10:30 and 11:00 and the time now 10:00, the expiry is
                // set to 10:30 UTC.
                var grBefore
                    = result.OrderBy(a => a.FinishTime).FirstOrDefault();

                if (grBefore != null)
                {
                    // Only a future finish time moves the expiry; if the earliest ride has already
                    // finished, SetExpiration is not called.
                    if (grBefore.FinishTime.ToUniversalTime() > DateTimeUtils.Now)
                    {
                        this.inMemoryInstantGrCache.SetExpiration(grBefore.FinishTime.ToUniversalTime());
                    }
                }

                // Subscribers receive the same list instance that is returned to the caller.
                messenger.PublishOnCurrentThread(new InstantRidesRefreshedMessage(result));

                return result;
            }
            catch (Exception exception)
            {
                var message = "Instant rides failed to load for InstantRidesGatewayOperation method.";
                Log.Warn(exception, message);
                // GetNextInstantRideAsync turns this null into its own null result through its
                // catch.
                return null;
            }
        }

        private async Task<int?> LoadLiveRidersCountFromApi(int routeId, CancellationToken token)
        {
            try
            {
                var op = new ApiGatewayOperationRidersCount(routeId, CancellationToken.None);
                var riders = await op.SendAsync(this.requestManager, QueueId.ServiceRequests).ConfigureAwait(continueOnCapturedContext: false);

                // The count is the number of riders the API returned for the route.
                var count = riders.Count;

                // Stored so that later cache reads through LoadLiveRidesCountFromCache return this
                // count.
                this.liveRidersCount[routeId] = count;

                messenger.PublishOnCurrentThread(new InstantRideLiveRidesCountRefreshedMessage(count, routeId));

                return count;
            }
            catch (Exception exception)
            {
                var message = "Instant ride live riders count failed to load for ApiGatewayOperationRidersCount method.";
                Log.Warn(exception, message);

                // default for int? is null, which GetLiveRidersCountAsync maps to 0.
                return default;
            }
        }

        private async Task<Dictionary<SydenorAttribute, List<double>>> GetInstantRideLeaderFromCdn(string virtualLeaderDataUrl, CancellationToken token)
        {
            try
            {
                // Because the Uri is built inside the try, a null or malformed URL becomes a
                // logged failure that returns null.
                var operation = new VirtualGroupRideLeaderCdnOperation(
                    new Uri(virtualLeaderDataUrl), 
                    new RetryHttpRequestAsyncPolicy.Builder()
                        .WithConstDelay(2, 2)
                        .Build(),
                    token);

                // Uses the Models queue, whereas the API loaders use ServiceRequests.
                return await operation.SendAsync(this.requestManager, QueueId.Models);
            }
            catch (Exception exception)
            {
                Log.Warn($"Information about virtual instant ride leader has not been downloaded from url {virtualLeaderDataUrl}.", exception);
            }

            return null;
        }

        private async Task<UserData> GetInstantRideLeaderSettings(int leaderId, CancellationToken token)
        {
            try
            {
                // A failure is logged and gives null, and GetVirtualLeaderData then keeps the
                // default leader settings.
                var operation = new ApiOperationGetUser(leaderId, retryPolicy: new RetryHttpRequestAsyncPolicy.Builder()
                            .WithConstDelay(2, 2)
                            .Build());

                return await operation.SendAsync(token);
            }
            catch (Exception exception)
            {
                Log.Warn($"Information about virtual instant ride leader settings cannot be loaded. - leaderId {leaderId}.", exception);
            }

            return null;
        }

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly HttpRequestManager requestManager;

        private readonly CacheSyncOne<List<InstantRideInfoData>> inMemoryInstantGrCache;

        private readonly CacheSync<int, int?> inMemoryLiveRidesCountCache;

        /// <summary>
        /// Last count fetched per route id. It is written only by LoadLiveRidersCountFromApi and
        /// read by LoadLiveRidesCountFromCache.
        /// </summary>
        private readonly Dictionary<int, int> liveRidersCount = new Dictionary<int, int>();

        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);

        /// <summary>
        /// With AlwaysRefreshFromApi set, both spans use DebugSyncSpan of one minute; otherwise the
        /// ride list refreshes every ten minutes and the live count every minute.
        /// </summary>
        private static readonly TimeSpan InstantGroupRideSyncSpan
            = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromMinutes(10);

        private static readonly TimeSpan LiveRidesCountSyncSpan
            = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromMinutes(1);

        /// <summary>
        /// Null until the first successful full load.
        /// </summary>
        private InstantRideInfoData[] instantGroupRides;

        /// <summary>
        /// Route whose live count RefreshAsync keeps fresh; it is 0 before any
        /// GetLiveRidersCountAsync call.
        /// </summary>
        private int currentRouteId;
    }
}
