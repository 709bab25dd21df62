/*
 * Keeps the current user's subscription state and the in-app subscription store. Subscription data
 * is read through a per-user cache backed by the server. Each time the snapshot differs from the
 * previous one, a UserSubscriptionUpdatedMessage is published. Purchases, trial extensions and
 * returning-user bonuses go to the server and then force a cache refresh, so the snapshot reflects
 * the change. Store setup runs in the background from the constructor. Regaining application focus
 * after more than 15 seconds away also forces a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Common.Messages;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Login;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.Backend.Utils;
using Sydenor.Backend.User.Subscription.Analytics;
using Sydenor.Backend.User.Subscription.Api;
using Sydenor.Backend.User.Subscription.ReturningUserBonus;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.User.Subscription.Cache;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.User.Subscription
{
    [UsedImplicitly]
    public class UserSubscriptionManager :
        EventAggregatorSubscriber,
        IUserSubscriptionManager,
        IUserMandatoryDataLoader,
        ICachedData,
        IHandle<ApplicationFocusChangedMessage>
    {
        #region Private properties

        /// <summary>
        /// Serves both as the cache's name and as the single key its one entry is stored under.
        /// </summary>
        private const string SubscriptionCacheName = "subscription_cache";

        [NotNull] private readonly HttpRequestManager requestManager;
        [NotNull] private readonly IInAppStoreFactory storeFactory;
        [NotNull] private readonly ICurrentDateTimeProvider dateTimeProvider;
        [NotNull] private readonly IClock monotonicClock;
        [NotNull] private readonly ISydenorCache<UserSubscriptionData> subscriptionCache;
        [CanBeNull] private readonly ReturningUserBonusActivator returningUserBonusActivator;
        [NotNull] private readonly IAnalyticEventManager analyticEventManager;

        [CanBeNull] private IInAppStore inAppStore;
        [NotNull] private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Monotonic-clock time when focus was last lost. The default value means focus has never
        /// been lost, and then regaining focus does not trigger a reload.
        /// </summary>
        private TimeSpan lastOutOfFocusTimestamp;
        /// <summary>
        /// Focus must be away for strictly longer than this before a reload happens on return.
        /// </summary>
        private static readonly TimeSpan MinimalOfFocusTimeForInvalidation = TimeSpan.FromSeconds(15);
        /// <summary>
        /// The entry lives for 14 days in total. Within that time, reads older than
        /// SubscriptionCacheValidity are refetched: 5 seconds when AlwaysRefreshFromApi is set,
        /// otherwise 5 minutes.
        /// </summary>
        private static readonly TimeSpan SubscriptionCacheLifeTime = TimeSpan.FromDays(14);
        private static readonly TimeSpan SubscriptionCacheValidity = AppConfig.AlwaysRefreshFromApi
            ? TimeSpan.FromSeconds(5)
            : TimeSpan.FromMinutes(5);

        #endregion

        #region Interface

        /// <summary>
        /// Stays false until SetUpAsync has created a store. It also stays false on unsupported
        /// platforms or when no plan is configured.
        /// </summary>
        public bool CanPurchaseSubscriptionInApp => inAppStore?.CanMakePayments ?? false;

        public UserSubscription UserSubscription { get; private set; }

        /// <summary>
        /// Empty until the store is created. It is rebuilt from the store's products after setup
        /// and after each purchase.
        /// </summary>
        public IReadOnlyCollection<SubscriptionPlan> InAppSubscriptionPlans { get; private set; } =
            Array.Empty<SubscriptionPlan>();

        public UserSubscriptionManager(
            [NotNull] HttpRequestManager requestManager,
            [NotNull] IOAuthTokenProvider oAuthTokenProvider,
            [NotNull] IInAppStoreFactory inAppStoreFactory,
            [NotNull] PlatformMethods platformMethods,
            [NotNull] ICurrentDateTimeProvider dateTimeProvider,
            [CanBeNull] ReturningUserBonusActivator returningUserBonusActivator,
            [NotNull] IClock clock,
            [NotNull] IAnalyticEventManager analyticEventManager)
        {
            this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
            this.dateTimeProvider = dateTimeProvider ?? throw new ArgumentNullException(nameof(dateTimeProvider));

            monotonicClock = clock ?? throw new ArgumentNullException(nameof(clock));

            this.returningUserBonusActivator = returningUserBonusActivator;

            this.analyticEventManager = analyticEventManager ?? throw new ArgumentNullException(nameof(analyticEventManager));

            if (platformMethods == null)
            {
                throw new ArgumentNullException(nameof(platformMethods));
            }

            storeFactory = inAppStoreFactory ?? throw new ArgumentNullException(nameof(inAppStoreFactory));

            // The cache is bound to the user id read once here, and SubscriptionCacheItemProvider
            // fetches the data from the server.
            subscriptionCache = SydenorCacheBuilder<UserSubscriptionData>
                .GetBuilder(SubscriptionCacheName, setup =>
                    new SubscriptionCacheItemProvider(setup, requestManager, dateTimeProvider, platformMethods))
                .WithUserId(oAuthTokenProvider.UserId)
                .WithDefaultLifeTime(SubscriptionCacheLifeTime)
                .WithDefaultItemTimeValidity(SubscriptionCacheValidity)
                .WithoutSizeLimitation()
                .Build();

            // Fire-and-forget: the constructor returns before the store is ready, and SetUpAsync
            // logs its own failures.
            SetUpAsync().AsyncCall();
        }

        /// <returns>is the subscription is completed</returns>
        public async Task<bool> PurchasePlan(SubscriptionPlan plan)
        {
            try
            {
                // The check sits inside the try, so a null plan still sends the checkout_failed
                // event before the exception is rethrown. The failure event skips the price
                // context when the plan is null.
                if (plan == null)
                {
                    throw new ArgumentNullException(nameof(plan));
                }

                // The receipt is bound to the account through the callback the store invokes for
                // the purchased product.
                await inAppStore.PurchaseProduct(plan.Id, async product => { await BindReceipt(product); });

                InAppSubscriptionPlans =
                    inAppStore.Products.Select(p => new SubscriptionPlan(p)).ToArray();

                // Pauses for five fixed seconds before the forced reload.
                await Task.Delay(TimeSpan.FromSeconds(5));

                // Reload errors are logged and swallowed, so a failed refresh does not turn a
                // completed purchase into a failure.
                await TrySubscriptionForceReload();

                await SendSuccessfulCheckOutAnalyticEventAsync(plan);

                // The only return value is true; every failure ends in a rethrown exception.
                return true;
            }
            catch (Exception e)
            {
                await SendFailCheckOutAnalyticEventAsync(plan, e.Message);
                throw;
            }

        }

        public async Task<UserSubscription> GetUserSubscriptionAsync(bool forceFresh = default)
        {
            // With forceFresh the cached item is refetched whatever its age; otherwise the cache's
            // validity window decides.
            var cachedData = forceFresh ? await subscriptionCache.GetForceRefreshAsync(SubscriptionCacheName) : await subscriptionCache.GetAsync(SubscriptionCacheName);

            // The age passed on is the time since the server update. For example, data last
            // updated at 10:00 and read at 10:03 gives an age of 3 minutes.
            var data = new UserSubscription(cachedData, monotonicClock, dateTimeProvider.GetNow().Subtract(cachedData.LastServerUpdateUtc));

            // An update is published only when the new snapshot differs from the stored one, so
            // repeated identical reads stay silent.
            if (!data.Equals(UserSubscription))
            {
                messenger.PublishOnCurrentThread(new UserSubscriptionUpdatedMessage(data));
            }

            return UserSubscription = data;
        }

        private async Task SetUpAsync()
        {
            try
            {
                // On unsupported platforms the method returns before any store exists.
                if (!storeFactory.IsCurrentPlatformSupported)
                {
                    return;
                }

                // Google Play maps to GooglePay, and any other store type falls back to AppStore.
                var authority = storeFactory.StoreType switch
                {
                    InAppStoreType.AppStore => SubscriptionAuthorityType.AppStore,
                    InAppStoreType.GooglePlay => SubscriptionAuthorityType.GooglePay,
                    _ => SubscriptionAuthorityType.AppStore
                };

                var subscriptionSettings = await LoadSubscriptionPlanForChannel(authority);

                // With no plans from the server, no store is created.
                if (subscriptionSettings.Length == 0)
                {
                    return;
                }

                // Only the first plan returned is registered with the store, as a subscription
                // product whose id is the plan id.
                var productDefinitions = new List<UnityEngine.Purchasing.ProductDefinition>
                {
                    new UnityEngine.Purchasing.ProductDefinition(subscriptionSettings[0].Id, subscriptionSettings[0].Id, UnityEngine.Purchasing.ProductType.Subscription)
                };

                inAppStore = await storeFactory.CreateStoreAsync(productDefinitions);

                // Purchases the store reports on its own, such as restored or pending ones, are
                // bound only if their store-specific id matches a known plan. Otherwise an
                // InAppStoreException is thrown.
                inAppStore.UnsolicitedProductPurchaseAction = async product =>
                {
                    if (InAppSubscriptionPlans.All(p => p.Id != product.definition.storeSpecificId))
                    {
                        throw new InAppStoreException(
                            $"Product does not match any know id. Unknown Product {product}");
                    }


                    await BindReceipt(product);
                };

                InAppSubscriptionPlans =
                    inAppStore.Products.Select(p => new SubscriptionPlan(p)).ToArray();
            }
            catch (Exception e)
            {
                // Setup failures are only logged, and the manager then works without a store.
                Log.Warn("Error during initial set up", e);
            }
        }

        private async Task<StoreProductSettingsData[]> LoadSubscriptionPlanForChannel(SubscriptionAuthorityType authority)
        {
            var api = new GetStoreProductsApiGatewayOperation(authority);

            return await api.SendAsync(requestManager, QueueId.ServiceRequests);
        }

        private async Task BindReceipt(UnityEngine.Purchasing.Product product)
        {
            // The authority comes from the created store's type, with the same Google Play →
            // GooglePay mapping as in SetUpAsync, and the product's localized price and ISO
            // currency are sent with it.
            var api = new BindReceiptApiGatewayOperation(new StoreTransactionData
            {
                Authority = inAppStore.StoreType == InAppStoreType.GooglePlay
                    ? SubscriptionAuthorityType.GooglePay
                    : SubscriptionAuthorityType.AppStore,
                Receipt = product.receipt,
                Currency = product.metadata.isoCurrencyCode,
                Price = product.metadata.localizedPrice
            });

            await api.SendAsync(requestManager, QueueId.ServiceRequests);

            Log.Info("IAP subscription Bonded");
        }

        public async Task<ExtendTrialApiGatewayOperationResult> ExtendTrial(string campaignId)
        {
            try
            {
                // With ConfigureAwait(false), the rest of the method, including the reload and any
                // update message it publishes, may run off the calling context.
                var result = await new ExtendTrialApiGatewayOperation(campaignId).SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);

                // Reached only when no exception was thrown, so the subscription is refreshed
                // after a completed request; reload errors are swallowed.
                await TrySubscriptionForceReload();

                // A missing result is reported as GeneralError with no status code.
                return result ?? new ExtendTrialApiGatewayOperationResult(ExtendTrialFailureReason.GeneralError);
            }
            catch (ExtendTrialApiGatewayOperationException e)
            {
                // Server-side rejections keep their status code and parsed reason. No reload is
                // done in this case.
                return new ExtendTrialApiGatewayOperationResult(e.HttpStatusCode, e.FailureReason);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to complete Extend Trial API operation");

                // Any other failure, such as a network error, is logged and reported as
                // GeneralError without a status code.
                return new ExtendTrialApiGatewayOperationResult(ExtendTrialFailureReason.GeneralError);
            }
        }

        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            // Once a snapshot exists, later calls return true at once without a network call.
            if (MandatoryDataReady)
            {
                return true;
            }

            try
            {
                // The first load is always forced fresh, whatever the cache holds.
                UserSubscription = await GetUserSubscriptionAsync(true);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, $"Mandatory data cannot be loaded, cause: {e.Message}");
                // Failures are logged and reported as false, not thrown.
                return false;
            }
        }

        public bool IsReturningUserBonusAvailable() => returningUserBonusActivator.IsBonusAvailable(UserSubscription);

        public async Task<ActivateBonusApiGatewayOperationResult> TryActivateReturningUserBonus()
        {
            // The subscription is reloaded afterwards whatever the activation result.
            var result = await returningUserBonusActivator.TryActivate();

            await TrySubscriptionForceReload();

            return result;
        }
        #endregion

        /// <summary>
        /// True once any snapshot has been loaded, fresh or from the cache.
        /// </summary>
        public bool MandatoryDataReady => UserSubscription != null;

        public void ClearCachedData()
        {
            // Fire-and-forget invalidation. The in-memory UserSubscription keeps its last value.
            subscriptionCache.InvalidateAllAsync().AsyncCall();
        }

        protected override void DoDisposeManaged()
        {
            if (inAppStore != null)
            {
                // Detaching the callback stops the store from binding receipts through this
                // manager after disposal.
                inAppStore.UnsolicitedProductPurchaseAction = null;
            }

            base.DoDisposeManaged();
        }

        void IHandle<ApplicationFocusChangedMessage>.Handle(ApplicationFocusChangedMessage message)
        {
            var now = monotonicClock.Now;

            if (message.HasFocus)
            {
                // Skips the reload if focus was never lost, if the gap is 15 seconds or less, or
                // if a purchase is running. For example, losing focus at 100 s and regaining it at
                // 110 s gives a 10 s gap and no reload, while regaining it at 120 s gives 20 s and
                // a reload.
                if (lastOutOfFocusTimestamp == default ||
                    (now - lastOutOfFocusTimestamp) <= MinimalOfFocusTimeForInvalidation || inAppStore?.PurchaseInProgress == true)
                {
                    return;
                }

                // Fire-and-forget; errors are logged inside the call.
                TrySubscriptionForceReload().AsyncCall();
            }
            else
            {
                // Only focus loss updates the timestamp, so each gap is measured from the most
                // recent loss.
                lastOutOfFocusTimestamp = now;
            }
        }

        private async Task TrySubscriptionForceReload()
        {
            try
            {
                // Forces a server fetch, and through GetUserSubscriptionAsync it updates
                // UserSubscription and publishes a change message.
                await GetUserSubscriptionAsync(true);
            }
            catch (Exception e)
            {
                // Swallowing here lets purchase, trial and bonus flows finish even when the
                // refresh fails.
                Log.Warn(e, $"Call of {nameof(TrySubscriptionForceReload)} ends with error");
            }
        }

        private async Task SendSuccessfulCheckOutAnalyticEventAsync(SubscriptionPlan plan)
        {
            const string EventName = "checkout_succesful";

            try
            {
                // The price and currency context is registered before the event is created and
                // sent.
                analyticEventManager
                    .CreateContextDataCollector<UserSubscriptionCheckOutContext>()
                    .WithAmount(plan.Price)
                    .WithCurrency(plan.CurrencyCode)
                    .Register();

                await analyticEventManager
                    .CreateEventDataCollector(EventName)
                    .SendAsync();
            }
            catch (Exception e)
            {
                // Analytics failures are logged and never reach the purchase flow.
                Log.Warn(e, "Sending analytic event: {Name} was failed", EventName);
            }
        }

        private async Task SendFailCheckOutAnalyticEventAsync(SubscriptionPlan plan, string reason)
        {
            const string EventName = "checkout_failed";

            try
            {
                // With a null plan, the event is sent without price and currency context.
                if (plan != null)
                {
                    analyticEventManager
                        .CreateContextDataCollector<UserSubscriptionCheckOutContext>()
                        .WithAmount(plan.Price)
                        .WithCurrency(plan.CurrencyCode)
                        .Register();
                }

                // The reason is the message of the exception that ended the purchase.
                analyticEventManager.RegisterEventFailedContext(reason);

                await analyticEventManager
                    .CreateEventDataCollector(EventName)
                    .SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Sending analytic event: {Name} was failed", EventName);
            }
        }
    }

    /// <summary>
    /// Published with the new snapshot each time GetUserSubscriptionAsync loads one that differs
    /// from the previous one.
    /// </summary>
    public sealed class UserSubscriptionUpdatedMessage
    {
        public UserSubscription CurrentUserSubscription { get; }

        public UserSubscriptionUpdatedMessage(UserSubscription userSubscription)
        {
            CurrentUserSubscription = userSubscription;
        }
    }
}
