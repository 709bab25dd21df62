/*
 * Serves cycling route data to callers: category lists and route infos through the base category
 * manager, plus per-route details and a recommended list that each sit behind a cache sync.
 * Details are looked up in an in-memory dictionary, then in the RouteDao, and refreshed from the
 * API. Each refresh writes to the DAO, updates the memory copy and publishes a messenger event.
 * Rating or favouriting a route sends the API call and then refreshes that route's detail. The
 * class also stores the user's last route filter and turns stored last positions into completion
 * and progress values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Category;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Route-specific layer over the generic category manager, and also the loader that reports
    /// whether the trial routes are available.
    /// </summary>
    public class RouteManager : CategoryItemsManager<RouteInfoData>, IUserMandatoryDataLoader, IRouteManager
    {
        private readonly RouteDao routeDao;

        /// <summary>
        /// In-memory layer for route details, filled from the DAO on a miss or by an API refresh.
        /// It is a concurrent dictionary, so reads and refresh writes may overlap.
        /// </summary>
        private readonly ConcurrentDictionary<int, RouteDetailData> routeDetails;
        /// <summary>
        /// Seeded from the DAO at construction and replaced as a whole by RefreshRecommended;
        /// readers get copies through GetCachedRecommended.
        /// </summary>
        private readonly List<RouteRecommendationData> recommendedRoutes;

        private readonly CacheSyncOne<IReadOnlyList<RouteRecommendationData>> recommendedCacheSync;
        private readonly CacheSync<int, RouteDetailData> detailCacheSync;
        
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private readonly HttpRequestManager requestManager;
        private readonly IUserManager userManager;
        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly FeatureManager featureManager;

        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Normally one hour; it drops to one minute when AlwaysRefreshFromApi is set.
        /// </summary>
        private static readonly TimeSpan RouteSyncSpan = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);
        /// <summary>
        /// Normally five minutes; it drops to one minute when AlwaysRefreshFromApi is set.
        /// </summary>
        private static readonly TimeSpan RecommendedSyncSpan = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromMinutes(5);

        public RouteManager(int userId) : base(new CategoryDao("routes", userId), new RouteDao(userId))
        {
            userManager = IoC.Get<IUserManager>() ??
                          throw new Exception("Required IUserManager not provided by IoC.");
            requestManager = IoC.Get<HttpRequestManager>() ??
                             throw new Exception("Required HttpRequestManager not provided by IoC.");

            featureManager = IoC.Get<FeatureManager>();

            // ItemsDao is the RouteDao handed to the base constructor above, so this cast gets
            // back its route-specific methods.
            routeDao = ItemsDao as RouteDao;

            routeDetails = new ConcurrentDictionary<int, RouteDetailData>();
            // Must run after routeDao is assigned, because it reads the persisted recommended list
            // through it.
            recommendedRoutes = routeDao.LoadRecommended();

            userSubscriptionManager = IoC.Get<IUserSubscriptionManager>() ??
                                      throw new Exception("Required IUserSubscriptionManager not provided by IoC.");

            // The cache syncs get the cached readers and refreshers declared below. They are
            // created last so that routeDetails and recommendedRoutes already exist when those
            // delegates read them.
            detailCacheSync = new CacheSync<int, RouteDetailData>(GetCachedRouteDetail, RefreshRouteDetail, RouteSyncSpan);
            recommendedCacheSync = new CacheSyncOne<IReadOnlyList<RouteRecommendationData>>(GetCachedRecommended, RefreshRecommended, RecommendedSyncSpan);
        }

        protected override ApiOperationGetCategories GetCategoriesApiOperation => new ApiOperationGetRouteCategories();

        /// <summary>
        /// True only when every trial route id resolves in the loaded Items. An empty trial list
        /// gives true.
        /// </summary>
        public bool MandatoryDataReady
        {
            get
            {
                foreach (var routeId in DefaultRoute.TrialRecommendedRoutes)
                {
                    var route = GetRouteInfo(routeId);
                    if (route == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Wipes every layer: base category data, DAO rows, both in-memory collections, and marks
        /// both cache syncs expired.
        /// </summary>
        public override void ClearCachedData()
        {
            base.ClearCachedData();

            routeDao.RemoveAll();
            routeDetails.Clear();
            recommendedRoutes.Clear();

            detailCacheSync.SetExpiredAll();
            recommendedCacheSync.SetExpired();
        }

        /// <summary>
        /// Reports failure as false instead of throwing. Cancellation is logged at Info level and
        /// any other exception at Error level.
        /// </summary>
        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                await GetMandatoryTrialRoutes(ct);

                return true;
            }
            catch (OperationCanceledException canceledException)
            {
                Log.Info(canceledException, "Mandatory data cannot be loaded, cause operation was canceled!");
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Mandatory data cannot be loaded, cause: {ex.Message}");
                return false;
            }
        }

        protected override ApiOperation<IReadOnlyList<RouteInfoData>> GetCategoryItemsApiOperation(int categoryId)
        {
            // The list request carries whether the current user is a new trial user under their
            // subscription.
            return new ApiOperationGetRoutesList(categoryId, userManager.GetUser().IsNewUserTrial(userSubscriptionManager.UserSubscription));
        }

        public IReadOnlyList<RouteInfoData> GetRoutesInfo(int categoryId, out bool expired)
        {
            return GetCategoryItems(categoryId, out expired).ToList();
        }

        public RouteInfoData GetRouteInfo(int routeId)
        {
            // Linear search over the loaded items; returns null when the route is not among them.
            return Items.FirstOrDefault(r => r.Id == routeId);
        }

        public RouteDetailData GetRouteDetail(int routeId)
        {
            return detailCacheSync.Get(routeId);
        }

        public async Task<RouteDetailData> GetRouteDetailAsync(int routeId)
        {
            var detail = detailCacheSync.Get(routeId);

            // When the cache sync yields nothing, this forces a fresh fetch with no cancellation
            // token.
            return detail ?? await GetFreshRouteDetailAsync(routeId, CancellationToken.None);
        }

        /// <summary>
        /// An async void entry point, so every exception is handled here. A route id of 0 or below
        /// calls success with null. A null detail only logs a warning and does not call success.
        /// final runs on every path.
        /// </summary>
        public async void GetRouteDetailCachedOrFresh(int routeId, Action<RouteDetailData> success, Action final = null)
        {
            try
            {
                if (routeId <= 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                
                var routeDetail = await GetRouteDetailAsync(routeId);
                
                if (routeDetail != null)
                {
                    success?.Invoke(routeDetail);
                }
                else
                {
                    Log.Warn(
                        $"[Thread: {Thread.CurrentThread.ManagedThreadId}] - Route info for selected route {routeId} not downloaded properly.");
                }
            }
            catch (OperationCanceledException canceledException)
            {
                Log.Info(canceledException, $"Route {routeId} selection handling canceled.");
            }
            catch (ArgumentOutOfRangeException)
            {
                success?.Invoke(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Route {routeId} selection handling failed. E: {ex.Message}");
            }
            finally
            {
                final?.Invoke();
            }
        }

        public IReadOnlyList<RouteRecommendationData> GetRecommended()
        {
            return recommendedCacheSync.Get();
        }

        public async Task<RouteDetailData> GetFreshRouteDetailAsync(int routeId, CancellationToken token = default)
        {
            return await detailCacheSync.GetFreshAsync(routeId, token);
        }

        public async Task<IReadOnlyList<RouteInfoData>> SearchRoutes(RouteSearchFilter filter, CancellationToken token = default)
        {
            // Returns null when the send yields null; otherwise it returns a list copy.
            return (await new ApiOperationGetRoutesList(filter).SendAsync(token, false))?.ToList();
        }

        public async Task<List<RouteSplitResultData>> GetSplitResults(int id, CancellationToken token)
        {
            // The feature flag chooses the gateway endpoint over the older API operation.
            if (featureManager.HasFlag(FeatureFlag.NewRouteSplitResultEndpoint))
            {
                return (await new GetRouteSplitsResultsApiGatewayOperation(id, token).SendAsync(requestManager, QueueId.ServiceRequests)).ToList();
            }
            
            return (await new ApiOperationGetRouteSplitResults(id).SendAsync(token, true))?.ToList();
        }
        
        /// <summary>
        /// Any failure gives 0, so callers cannot tell a failed request from zero riders.
        /// </summary>
        public async Task<int> GetLiveRidersCount(int routeId)
        {
            var liveRidersCount = new ApiGatewayOperationRidersCount(routeId);
            try
            {
                var response = await liveRidersCount.SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);
                return response.Count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void SaveLastSelectedCategoryId(int categoryId)
        {
            // The lambda returns true only when it changed the stored category. A categoryId of -1
            // is never written.
            userManager.SaveIf(s =>
            {
                var lastRouteFilter = s.LastSelectedRouteFilter.LastRouteFilterCycling;

                if (lastRouteFilter.CategoryId == categoryId || categoryId == -1)
                {
                    return false;
                }

                lastRouteFilter.CategoryId = categoryId;

                return true;
            });
        }

        public void SaveLastSelectedRouteOrder(RouteOrder order)
        {
            // Returns false when the order already matches, so only a real change reports true.
            userManager.SaveIf(s =>
            {
                var lastRouteFilter = s.LastSelectedRouteFilter.LastRouteFilterCycling;

                if (lastRouteFilter.RouteOrder == order)
                {
                    return false;
                }

                lastRouteFilter.RouteOrder = order;

                return true;
            });
        }

        public void SaveLastRouteOrderType(RouteOrderType orderType)
        {
            // Same pattern as the other filter setters: it reports true only when the stored order
            // type changes.
            userManager.SaveIf(s =>
            {
                var lastRouteFilter = s.LastSelectedRouteFilter.LastRouteFilterCycling;

                if (lastRouteFilter.RouteOrderType == orderType)
                {
                    return false;
                }

                lastRouteFilter.RouteOrderType = orderType;

                return true;
            });
        }

        public ChangeRouteFilter GetLastSelectedRouteFilter()
        {
            // Null when there are no remote settings.
            return userManager.GetRemoteSettings()?.LastSelectedRouteFilter.LastRouteFilterCycling;
        }

        /// <summary>
        /// Does nothing to the caches and returns null when the API returns null.
        /// </summary>
        private async Task<IReadOnlyList<RouteRecommendationData>> RefreshRecommended()
        {
            var recommended = await new ApiOperationGetRecommendedList().SendAsync(false).ConfigureAwait(false);

            if (recommended == null)
            {
                return null;
            }

            // The route infos inside the recommendations are also upserted into the item store, so
            // GetRouteInfo can find recommended routes.
            routeDao.SaveRecommended(recommended);

            routeDao.AddOrUpdate(recommended.Select(r => r.Route));
            // Replaces the list in place rather than swapping the reference, because
            // GetCachedRecommended reads this same instance.
            recommendedRoutes.Clear();
            recommendedRoutes.AddRange(recommended);

            messenger.PublishOnCurrentThread(new RecommendedRoutesRefreshedMessage(recommended.ToList()));

            return recommended;
        }

        /// <summary>
        /// For each trial route, it uses the loaded info if present; otherwise it fetches the
        /// detail and takes its RouteInfo.
        /// </summary>
        private async Task GetMandatoryTrialRoutes(CancellationToken ct)
        {
            foreach (var routeId in DefaultRoute.TrialRecommendedRoutes)
            {
                var route = GetRouteInfo(routeId);
                if (route == null)
                {
                    var detail = await GetFreshRouteDetailAsync(routeId, ct);
                    route = detail?.RouteInfo;
                }

                // Requests the route's video screen from the media cache even when route is still
                // null, so a null key can reach MediaCache.Get.
                MediaCache.Get(route?.VideoScreen);

                // Checked after each route, so cancellation stops the loop between routes and not
                // during a fetch.
                ct.ThrowIfCancellationRequested();
            }
        }
        
        /// <summary>
        /// Checks memory first, then the DAO. A DAO hit is promoted into memory so later lookups
        /// skip the DAO. It returns null if neither has the route.
        /// </summary>
        private RouteDetailData GetCachedRouteDetail(int routeId)
        {
            var route = routeDetails.GetValueOrDefault(routeId);
            
            if (route == null)
            {
                route = routeDao.LoadRouteDetail(routeId);

                if (route != null)
                {
                    routeDetails[routeId] = route;
                }
            }

            return route;
        }
        
        private List<RouteRecommendationData> GetCachedRecommended()
        {
            // Returns a copy so a later refresh clearing the shared list does not change what
            // callers hold.
            return recommendedRoutes.ToList();
        }

        private async Task<RouteDetailData> RefreshRouteDetail(int routeId, CancellationToken token)
        {
            // A null response leaves both caches unchanged.
            var route = await new ApiOperationGetRouteDetail(routeId).SendAsync(token, false).ConfigureAwait(false);
            
            if (route != null)
            {
                routeDao.AddOrUpdateDetail(routeId, route);
                routeDetails[routeId] = route;

                // After a successful detail refresh, the base gets a chance to clear its stale
                // category data.
                TryClearCachedData();
            }

            // Published even when route is null, so subscribers must handle a null detail.
            messenger.PublishOnCurrentThread(new RouteDetailRefreshedMessage(routeId, route));

            return route;
        }

        /// <summary>
        /// Re-fetches the detail after rating so the cached detail reflects the new rating. This is
        /// async void, so exceptions are not caught here.
        /// </summary>
        public async void RateRoute(int routeId, int rating)
        {
            await new ApiOperationRateRoute(routeId, rating).SendAsync(false).ConfigureAwait(false);
            await RefreshRouteDetail(routeId, CancellationToken.None);
        }

        public void AddToFavourites(int routeId)
        {
            SetFavouriteRoute(routeId, OperationFavouriteType.Add);
        }

        public void RemoveFromFavourites(int routeId)
        {
            SetFavouriteRoute(routeId, OperationFavouriteType.Remove);
        }

        /// <summary>
        /// Runs in order: the favourite call, then the detail refresh, then the category refresh,
        /// so category lists see the changed favourite state.
        /// </summary>
        private async void SetFavouriteRoute(int routeId, OperationFavouriteType type)
        {
            await new ApiOperationFavourite(routeId, type).SendAsync(false).ConfigureAwait(false);
            await RefreshRouteDetail(routeId, CancellationToken.None);
            await RefreshCategories();
        }

        /// <summary>
        /// Compares the stored last position with the route length. With Length 1000: position 0 or
        /// less gives NotRidden, 500 gives InProgress, 1000 or more gives Completed.
        /// </summary>
        public RouteCompletion GetRouteCompletion(RouteInfoData routeInfo)
        {
            if (routeInfo == null)
            {
                return RouteCompletion.NotRidden;
            }

            var lastPositions = userManager.GetRemoteSettings()?.RouteLastPositions;

            if (lastPositions == null)
            {
                return RouteCompletion.NotRidden;
            }

            if (lastPositions.ContainsKey(routeInfo.Id))
            {
                var lastPosition = lastPositions[routeInfo.Id];

                if (lastPosition <= 0)
                {
                    return RouteCompletion.NotRidden;
                }

                if (lastPosition >= routeInfo.Length)
                {
                    return RouteCompletion.Completed;
                }

                return RouteCompletion.InProgress;
            }

            // A route with no stored position gets an entry of 0 saved, and is reported as not
            // ridden.
            userManager.Save(s => s.RouteLastPositions[routeInfo.Id] = 0);

            return RouteCompletion.NotRidden;
        }

        public float GetRouteProgress(RouteInfoData routeInfo)
        {
            if (routeInfo == null)
            {
                return 0;
            }

            // Called only for its side effect: it seeds a missing position entry before
            // GetProgress reads the dictionary.
            GetRouteCompletion(routeInfo);

            return routeInfo.GetProgress(userManager.GetRemoteSettings().RouteLastPositions);
        }

        /// <summary>
        /// Unlike ClearCachedData, this clears only route storage and details; categories and the
        /// recommended list stay untouched.
        /// </summary>
        public void ClearRouteCache()
        {
            routeDao.Delete();
            routeDetails.Clear();
            detailCacheSync.SetExpiredAll();
        }

        protected override List<int> TryClearCachedData(bool force = false)
        {
            // Each id the base reports as cleared is also expired in the detail cache sync.
            var clearedCategories = base.TryClearCachedData(force);

            foreach (var c in clearedCategories)
            {
                detailCacheSync.SetExpired(c);
            }

            return clearedCategories;
        }

        public override IReadOnlyList<CategoryData> GetCategories(out bool expired)
        {
            // Only categories that pass the cycling-sport filter are returned.
            return base.GetCategories(out expired).Where(category => category.FilterOnlyCyclingSport()).ToList();
        }

        protected override void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories)
        {
            messenger.PublishOnCurrentThread(new RouteCategoriesRefreshedMessage(categories));
        }

        protected override void PublishMessageAfterRefreshCategoriesByCategoryId(
            int categoryId,
            IReadOnlyList<RouteInfoData> itemsList)
        {
            messenger.PublishOnCurrentThread(new RoutesInfoRefreshedMessage(categoryId, itemsList));
        }
    }
    
    /// <summary>
    /// Search criteria handed to ApiOperationGetRoutesList by SearchRoutes.
    /// </summary>
    public class RouteSearchFilter
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public bool SupportsAr { get; set; }
        public bool ArFirst { get; set; }
    }
}
