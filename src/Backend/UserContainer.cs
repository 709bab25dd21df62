/*
 * Keeps the per-user service instances in a type-keyed dictionary that a SimpleContainer reaches
 * through handlers, so lookups of those service types return whatever the current user's Configure
 * stored. The expected order is AddHandlers once, then Configure to build every manager for a
 * logged-in user, then Init to connect the hub and start the mandatory data load. Set feeds two
 * side collections: the loaders that must finish before the user is ready, and, at the end of
 * Configure, the refreshables run by RefreshAsync. LogoutAll clears user-scoped global state and
 * disconnects, while RemoveAll disposes and drops every stored instance so the next Configure
 * starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.ABTesting;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Career;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Coins;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Login;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.Network.Storage;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Recombee;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Analytics;
using Sydenor.Backend.Route.RouteCollection;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPeaks;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.ReturningUserBonus;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.PersonalRecords;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Video;
using Sydenor.Utils.Threading;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device;

namespace Sydenor.Backend
{
    /// <summary>
    /// Acts both as a refreshable and as a mandatory-data loader that aggregates the loaders of the
    /// services it stores.
    /// </summary>
    public class UserContainer : IRefreshable, IUserMandatoryDataLoader
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IEventAggregator messenger;
        /// <summary>
        /// Service instances keyed by the type they were registered under; one instance may sit
        /// under several keys. Every read and write goes through a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<Type, object> entries;
        /// <summary>
        /// Built from the stored services at the end of Configure and set to null by RemoveAll.
        /// </summary>
        private Refreshables refreshables;
        
        /// <summary>
        /// Wraps ExecuteMandatoryDataInit; MandatoryDataInit goes through this wrapper rather than
        /// calling the method directly.
        /// </summary>
        private readonly OnlyOneTask<bool> mandatoryInitTask;

        /// <summary>
        /// Stored services that also implement IUserMandatoryDataLoader, appended by Set in
        /// registration order.
        /// </summary>
        private readonly List<IUserMandatoryDataLoader> onInitLoader;
        private readonly IBuildConfig buildConfig;

        private IUserManager userManager;

        /// <summary>
        /// True only between the end of a successful Configure and the next LogoutAll or RemoveAll;
        /// it gates RefreshAsync.
        /// </summary>
        private bool configured;

        public UserContainer(IEventAggregator messenger, IBuildConfig buildConfig)
        {
            this.messenger = messenger;
            // A null build config falls back to the instance resolved from IoC.
            this.buildConfig = buildConfig ?? IoC.Get<IBuildConfig>();
            
            entries = new Dictionary<Type, object>();
            onInitLoader = new List<IUserMandatoryDataLoader>();
            mandatoryInitTask = new OnlyOneTask<bool>(ExecuteMandatoryDataInit);
        }

        async Task IRefreshable.RefreshAsync()
        {
            // Skips refreshing until Configure has finished, so a refresh never runs over a
            // half-built set of services.
            if (!configured) return;

            // refreshables is null after RemoveAll; the null-conditional turns that case into an
            // already completed task.
            await (refreshables?.Run() ?? Task.CompletedTask);
        }

        public Task<bool> MandatoryDataInit(CancellationToken ct) => mandatoryInitTask.GetOrInvokeAsync(ct);
        
        /// <summary>
        /// All over an empty list is true, so before Configure or after RemoveAll this reports
        /// ready even though nothing was loaded.
        /// </summary>
        public bool MandatoryDataReady => onInitLoader.All(l => l.MandatoryDataReady);

        #region Add Handler methods

        /// <summary>
        /// Each handler calls Get when its type is resolved, not now, so these registrations can
        /// happen before any user exists; until Configure stores an instance, resolving one of
        /// these types yields null.
        /// </summary>
        public void AddHandlers(SimpleContainer container)
        {
            AddHandler<IUserManager>(container);
            AddHandler<CareerManager>(container);
            AddHandler<RouteManager>(container);
            AddHandler<WorkoutManager>(container);
            AddHandler<IChallengeManager>(container);
            AddHandler<EventManager>(container);
            AddHandler<IServerDateTimeProvider>(container);
            AddHandler<TrainingManager>(container);
            AddHandler<IUserSubscriptionManager>(container);
            AddHandler<DeviceSetManager>(container);
            AddHandler<UserDeviceSetsDao>(container);
            AddHandler<TrainingPeaksManager>(container);
            AddHandler<IOnboardingManger>(container);
            AddHandler<ILiveSegmentManager>(container);
            AddHandler<ITrialChallengeManager>(container);
            AddHandler<ITrainingPlanManager>(container);
            AddHandler<IActivityManager>(container);
            AddHandler<ISessionSnapshotManager>(container);
            AddHandler<ISignalRAppStateProvider>(container);
            AddHandler<CompAppHub>(container);
            AddHandler<IVideoPlayerFactory>(container);
            AddHandler<ICategoryRouteSelectionAnalytics>(container);
            AddHandler<IAvatarInfoManager>(container);
            AddHandler<IAssetInstanceManager>(container);
            AddHandler<IUserAvatarManager>(container);
            AddHandler<IRecombeeManager>(container);
            AddHandler<InstantRideManager>(container);
            AddHandler<ABTestingManager>(container);
            AddHandler<IChallengeDataProvider>(container); 
            AddHandler<IPersonalRecordsManager>(container);
            AddHandler<IRouteCollectionManager>(container);
            AddHandler<ICoinsManager>(container);
            AddHandler<IAvatarAssetManager>(container);
            AddHandler<IUserAvatarInitializer>(container);
        }

        #endregion
        
        #region Configure methods

        /// <summary>
        /// Builds and stores every per-user service. Managers that depend on others are created
        /// after them, e.g. ChallengeManager after ChallengeDataProvider and the avatar initializer
        /// after the info and asset managers. A null user throws ArgumentNullException before
        /// anything is stored.
        /// </summary>
        public void Configure(UserData user, bool isUserFresh, FeatureManager featureManager = null)
        {
            Log.Info("UserContainer.Configure started.");
            if (user == null)
            {
                Log.Fatal("user null, should not happen.");
                throw new ArgumentNullException(nameof(user));
            }

            // Pushes the user id into the feature and log-once managers before any service is
            // created; LogoutAll resets both to -1.
            SetUserId(user.Id);

            // Kept in a field as well as stored, since OnboardingManger, DeviceSetManager and
            // RouteCollectionManager receive it directly.
            userManager = new UserManager(user, isUserFresh);
            Set(userManager);
            
            ICurrentDateTimeProvider clock = IoC.Get<ICurrentDateTimeProvider>();
            
            SignalRAppStateProvider signalRAppStateProvider = new SignalRAppStateProvider(clock);

            var connectionManager = new SignalRBestHttp(AppConfig.AppControlCompAppHubUrl, IoC.Get<BestHTTP.SignalRCore.IAuthenticationProvider>()) 
                { ReconnectPolicy = new CompAppRetryPolicy() };

            // This local shadows the messenger field; the managers below get this IoC instance,
            // except RouteCollectionManager, which gets the field through this.messenger.
            var messenger = IoC.Get<EventAggregator>();
            var tokenProvider = IoC.Get<IOAuthTokenProvider>();
            
            Set<ISignalRAppStateProvider>(signalRAppStateProvider);
            Set(new CompAppHub(connectionManager, signalRAppStateProvider, messenger, buildConfig, AppConfig.Version));
            
            Set(new CareerManager(user.Id, null, tokenProvider));
            
            var requestManager = IoC.Get<HttpRequestManager>();
            var analyticEventManager = IoC.Get<IAnalyticEventManager>();
            var settingsManager = IoC.Get<AppSettingsManager>();
            
            Set<ILiveSegmentManager>(new LiveSegmentManager(requestManager));
            Set<ITrialChallengeManager>(new TrialChallengeManager(user.Id, requestManager, analyticEventManager, settingsManager, null));
            Set<ITrainingPlanManager>(new TrainingPlanManager(requestManager, tokenProvider, clock, messenger));
            Set<IPersonalRecordsManager>(new PersonalRecordsManager(requestManager, tokenProvider, clock, messenger, featureManager));

            var abTestingManager = new ABTestingManager(user.Id);
            Set(abTestingManager);

            var returningUserBonusActivator = new ReturningUserBonusActivator(requestManager, clock, abTestingManager);

            Set<IUserSubscriptionManager>(
                new UserSubscriptionManager(
                    requestManager,
                    tokenProvider,
                    IoC.Get<IInAppStoreFactory>(),
                    IoC.Get<PlatformMethods>(),
                    clock,
                    returningUserBonusActivator,
                    IoC.Get<IClock>(),
                    analyticEventManager));
            Set(new RouteManager(user.Id));
            Set(new WorkoutManager(user.Id));
            
            var challengeDataProvider = new ChallengeDataProvider(user.Id);
            Set<IChallengeDataProvider>(challengeDataProvider);
            var challengeManager = new ChallengeManager(challengeDataProvider);
            Set<IChallengeManager>(challengeManager);
            
            Set<ICategoryRouteSelectionAnalytics>(new CategoryRouteSelectionAnalytics(analyticEventManager));
            
            Set<IRecombeeManager>(new RecombeeManager(tokenProvider));

            // ISignalRAppStateProvider is one of the types AddHandlers routes to Get, so when
            // those handlers back IoC this resolves to the provider stored a few lines above.
            var appStateProvider = IoC.Get<ISignalRAppStateProvider>();
            var storageFactory = IoC.Get<IRemoteStorageFactory>();
            
            Set<IActivityManager>(new ActivityManager(new ActivityDao(user.Id), requestManager, tokenProvider, storageFactory, appStateProvider));
            Set<ISessionSnapshotManager>(new SessionSnapshotManager(tokenProvider, storageFactory, appStateProvider, requestManager));
            
            Set(new InstantRideManager(requestManager, messenger));
            var eventManager = new EventManager(user.Id, requestManager, messenger);
            Set(eventManager);
            // The same EventManager is stored under a second key so it also answers server-time
            // requests.
            Set<IServerDateTimeProvider>(eventManager);
            
            Set(new TrainingPeaksManager(user.Id));
            Set<IOnboardingManger>(new OnboardingManger(userManager, requestManager, analyticEventManager));
            
            var avatarInfoManager = new AvatarInfoManager(requestManager, tokenProvider, clock, user.Id);
            Set<IAvatarInfoManager>(avatarInfoManager);
            
            var avatarAssetManager = new AvatarAssetManager(clock);
            Set<IAvatarAssetManager>(avatarAssetManager);
            
            var assetInstanceManager = new AssetInstanceManager(avatarAssetManager);
            IAvatarPartsManager avatarPartsManager = IoC.Get<IAvatarPartsManager>();
            Set<IUserAvatarInitializer>(new BasicUserAvatarInitializer(avatarPartsManager, assetInstanceManager, avatarInfoManager, avatarAssetManager,
                IoC.Get<AppSettingsManager>(), IoC.Get<ICancellationTokenProvider>()));
            Set<IAssetInstanceManager>(assetInstanceManager);
            Set<IUserAvatarManager>(new UserAvatarManager(avatarInfoManager, avatarPartsManager, messenger));
            
            Set<IVideoPlayerFactory>(new VideoPlayerFactory(buildConfig, IoC.Get<FeatureManager>()));
            // RouteManager resolves through its handler to the instance stored earlier in this
            // method, so this line must stay after Set(new RouteManager(...)).
            Set<IRouteCollectionManager>(new RouteCollectionManager(IoC.Get<RouteManager>(), IoC.Get<RouteVideoManager>(), userManager, challengeManager, this.messenger));
            
            Set<ICoinsManager>(new CoinsManager(requestManager));
            var orUndefinedDevicesDao = new UserDeviceSetsDao(user.Id);
            // The per-user DAO is stored under its own type whichever DAO the device set manager
            // ends up using.
            Set(orUndefinedDevicesDao);
            IDeviceSetsDao selectedDevicesDao;
            // The saved UseGlobalBike setting chooses between a device-set DAO shared across users
            // and this user's own DAO.
            if (settingsManager.Load().UseGlobalBike) {
                selectedDevicesDao = IoC.Get<GlobalDeviceSetsDao>();
                SydenorLogger.GetLogger().Info("Using GlobalDeviceSetsDao");
            } else {
                selectedDevicesDao = orUndefinedDevicesDao;
                SydenorLogger.GetLogger().Info("Using UserDeviceSetsDao");
            }
            
            MainDeviceAdapter mainDeviceAdapter = IoC.Get<MainDeviceAdapter>();
            // The default device set data depends on the app flavour: the LorvaVo adapter defaults
            // when IsLorvavoApp is set, otherwise the generic defaults.
            var deviceSetManager = new DeviceSetManager(selectedDevicesDao, DeviceEnvironment.GetInstance(), mainDeviceAdapter, userManager, AppConfig.SetSourcesTogether,
                buildConfig.IsLorvavoApp ? Device.LorvaVo.BaseLorvaVoDeviceAdapter.DefaultDeviceSetData : DeviceSetData.DefaultDeviceSetsData);

            // Only a forced flag changes UseSimulators; when it is false the manager keeps its own
            // default.
            if (AppConfig.ForceSimulatorEnabledOnStartUp)
            {
                deviceSetManager.UseSimulators = AppConfig.ForceSimulatorEnabledOnStartUp;
            }

            Set(deviceSetManager);
            Set(new TrainingManager());
            // Must run after the last Set, because it snapshots the stored services; anything
            // stored later is not refreshed.
            RegisterRefreshables();
            var analyticRegistration = IoC.Get<IAnalyticDataRegistration>();
            analyticRegistration.RegisterUser(user);
            // Set last, so if any step above throws, RefreshAsync keeps doing nothing.
            configured = true;

            Log.Info("UserContainer.Configure done.");
        }

        #endregion
        
        #region Init methods
        
        /// <summary>
        /// Expects Configure to have run, since Get&lt;CompAppHub&gt;() and the IoC lookups read
        /// the stored instances.
        /// </summary>
        public void Init(LoggedUserInfo userInfo)
        {
            // Errors from the version-change check are logged and swallowed so they never stop
            // initialization.
            TryCheckPreInitChanges(userInfo);
            
            // The hub connect starts only when the network check reports Connected, and it is not
            // awaited.
            if (IoC.Get<INetworkCheckingManager>().CurrentStatus.Status == NetworkCheckingStatusType.Connected)
                Get<CompAppHub>().ConnectAsync().AsyncCall();

            // The null-conditional covers the case where no trial challenge manager is resolved.
            IoC.Get<ITrialChallengeManager>()?.Init();
            
            // Starts the mandatory load without awaiting it or allowing cancellation; completion
            // is signalled by UserMandatoryDataLoadedMessage.
            MandatoryDataInit(CancellationToken.None);
        }
        
        #endregion

        #region Teardown methods

        /// <summary>
        /// Clears user-scoped global state but leaves the stored services in place; RemoveAll
        /// removes them. The user id -1 undoes SetUserId from Configure.
        /// </summary>
        public void LogoutAll()
        {
            RenderedRiderModelView.DestroySharedInstance();
            IoC.Get<IAssetInstanceManager>().ForceUnloadAll();
            IoC.Get<FeatureManager>().SetUserId(-1);
            IoC.Get<LogOnceManager>().SetUserId(-1);
            IoC.Get<IAnalyticDataRegistration>().UnregisterUser();
            IoC.Get<ABTestingManager>().SignOut();
            
            var compAppHub = IoC.Get<CompAppHub>();
            compAppHub?.DisconnectAsync().AsyncCall();
            
            // Stops RefreshAsync from running refreshables for the logged-out user.
            configured = false;
        }
        
        public void RemoveAll()
        {
            // Null-conditional because RemoveAll can run when Configure never stored a device set
            // manager.
            Get<DeviceSetManager>()?.Dispose();
            // Emptying the loader list makes MandatoryDataReady true again until the next
            // Configure.
            onInitLoader.Clear();
            lock (entries)
            {
                // Disposal happens while the lock is held, so a concurrent Get waits and then
                // finds the dictionary already cleared.
                foreach (var disposable in entries.Values.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }

                entries.Clear();
                refreshables = null;
            }

            configured = false;
        }
        
        #endregion
        
        #region Private methods

        private void SetUserId(int userId)
        {
            IoC.Get<FeatureManager>().SetUserId(userId);
            IoC.Get<LogOnceManager>().SetUserId(userId);
        }

        #region Get-Set methods

        private void AddHandler<TService>(SimpleContainer container)
        {
            // The lambda ignores the container argument and reads entries at resolve time.
            container.Handler<TService>(_ => Get<TService>());
        }

        /// <summary>
        /// A missing type gives null cast to T; callers use ?. for that case.
        /// </summary>
        public T Get<T>() => (T) Get(typeof(T));

        private object Get(Type type)
        {
            lock (entries)
            {
                return entries.GetValueOrDefault(type);
            }
        }

        /// <summary>
        /// Overwrites any instance already stored under TService. Loaders are appended without a
        /// duplicate check, so a loader stored under two keys is called twice per load.
        /// </summary>
        private void Set<TService>(TService impl)
        {
            lock (entries)
            {
                entries[typeof(TService)] = impl;
            }

            if (impl is IUserMandatoryDataLoader missionInitialization)
            {
                onInitLoader.Add(missionInitialization);
            }
        }

        private void RegisterRefreshables()
        {
            lock (entries)
            {
                // A fresh Refreshables replaces any previous one, so calling this again does not
                // register anything twice.
                refreshables = new Refreshables();
                foreach (var entry in entries.Values)
                {
                    if (!(entry is IRefreshable refreshable)) continue;
                    refreshables.Register(refreshable);
                }
            }
        }
        #endregion

        #region Init-teardown

        private void TryCheckPreInitChanges(LoggedUserInfo userInfo)
        {
            try
            {
                UpdateHelper.CheckAppVersionChangedForUser();
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error updating version for user: {e.Message}");
            }
        }
        
        #endregion

        #region MandatoryDataLoad
        
        
        /// <summary>
        /// Starts every loader and waits for all of them. Example: loaders returning true, false,
        /// true give false, which is logged, published and returned.
        /// </summary>
        private async Task<bool> ExecuteMandatoryDataInit(CancellationToken ct)
        {
            // Returns true without publishing anything when every loader already reports ready,
            // which includes the case of no loaders.
            if (MandatoryDataReady) return true;

            // ToArray forces the Select, so every loader's task is started here and they run
            // concurrently.
            var tasks = onInitLoader.Select(i => i.MandatoryDataInit(ct)).ToArray();
            try
            {
                var result = (await Task.WhenAll(tasks)).All(t => t);
                Log.Info("User mandatory data loaded (all success: {0})", result);

                // No message is published if the token was cancelled, even when every loader
                // finished.
                if (!ct.IsCancellationRequested)
                {
                    messenger.PublishOnCurrentThread(new UserMandatoryDataLoadedMessage(result));
                }
                
                return result;
            }
            catch (Exception e)
            {
                // Any failure, including a cancelled loader task surfacing through WhenAll, yields
                // false and publishes no message.
                Log.Warn(e, "Error during init of mandatory tasks");
                return false;
            }
        }
        
        #endregion
        

        #endregion
    }
}
