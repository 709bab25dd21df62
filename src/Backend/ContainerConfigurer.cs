/*
 * Builds the backend's dependency graph in a Caliburn.Micro SimpleContainer and drives its
 * lifecycle. Configure registers platform, storage, networking, auth, Firebase, device and
 * analytics services. Start initialises settings, language and several managers, then hands seven
 * objects to the RefreshManager, and Quitting disposes them. Most services are lazy singletons,
 * but a few are built immediately inside Configure, so every registration they resolve must appear
 * above them. The build config picks the PlatformMethods subclass and so the version string
 * UserDao receives. Analytics goes only to Google unless a Snowplow endpoint is configured and its
 * publisher builds without throwing.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Translation;
using BestHTTP.SignalRCore;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.AnalyticsNew.Google;
using Sydenor.Backend.AnalyticsNew.Snowplow;
using Sydenor.Backend.Api;
using Sydenor.Backend.AR;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Analytics;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Firebase;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Http.DeepLink.Resolver;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Login;
using Sydenor.Backend.Login.Analytics;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.Network.Storage;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Services;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend
{
    /// <summary>
    /// Keeps the build config given at construction; Configure uses it for the platform choice, the
    /// Lorvavo-only eager device adapter and the Snowplow publisher.
    /// </summary>
    class ContainerConfigurer : ContainerConfigurerBase
    {
        /// <summary>
        /// Static logger that reports the app version during Configure and which analytics
        /// publishers ended up active.
        /// </summary>
        private static readonly ILogger Log = SydenorLogger.GetLogger(typeof(ContainerConfigurer));
        private readonly IBuildConfig buildConfig;

        public ContainerConfigurer(IBuildConfig config)
        {
            this.buildConfig = config;
        }

        public override void Configure(SimpleContainer container)
        {
            // Registered first so platform selection and anything resolving IBuildConfig get this
            // same object.
            container.Instance(buildConfig);
            // Must come before the version log below, which resolves PlatformMethods; UsePlatform
            // already constructs that singleton here.
            ConfigurePlatform(container, buildConfig);

            container.Instance<IClock>(Clock.ClockInstance);

            Log.Info("Configuring app backend - version: " + container.GetInstance<PlatformMethods>().GetApplicationVersionWithBuild());

            var messenger = container.GetInstance<IEventAggregator>();

            // Built by hand so Configure can call AddHandlers on this exact object at the end, and
            // Start can register the same instance with the RefreshManager.
            var userContainer = new UserContainer(messenger, buildConfig);
            container.Instance(userContainer);
            // A handler runs on every resolution, and this one returns
            // DeviceEnvironment.GetInstance() instead of a container-built object.
            container.Handler<IDeviceEnvironment>(x => DeviceEnvironment.GetInstance());

            // Singleton registrations are lazy: nothing is constructed until first resolved, so
            // their order only matters for types this method resolves eagerly.
            container.Singleton<IStorageManager, StorageManager>();
            container.Singleton<FeatureManager>();
            container.Singleton<LargeFilesStorageManager>();
            container.Singleton<AppSettingsManager>();

            container.Singleton<ARManager>();
            container.Singleton<RouteVideoManager>();
            container.Singleton<TrainerManager>();
            container.Singleton<RefreshManager>();
            container.Singleton<MySydenorUris>();
            container.Singleton<SydenorComUrlProvider>();
            container.Singleton<MiscDao>();
            container.Singleton<MiscApiManager>();

            // Converter (data -> deepLink) has nothing to offer so here it is directly instantiated and provided by container
            container.Instance<IDeepLinkReceiver>(DeepLinkReceiverFactory.CreateReceiver());
            container.Singleton<IDeepLinkResolver, SydenorDeepLinkResolver>();
            container.Singleton<DeepLinkProcessor>();

            container.Singleton<IInAppStoreFactory, InAppStoreFactory>();

            container.Singleton<ICancellationSourceProvider, CancellationSourceProvider>();
            // One CancellationManager serves both interfaces, so code that manages cancellation
            // and code that asks for tokens share one state. Resolving the source provider here
            // creates that singleton during Configure.
            var cancellationManager = new CancellationManager(container.GetInstance<ICancellationSourceProvider>());
            container.Instance<ICancellationManager>(cancellationManager);
            container.Instance<ICancellationTokenProvider>(cancellationManager);
            container.Singleton<IHttpClientFactory, HttpClientFactory>();

            container.Singleton<HttpRequestManager>();

            container.Singleton<ApiManager>();

            container.Singleton<ICurrentDateTimeProvider, RealDateTimeProvider>();

            container.Singleton<IJwtTokenProvider, JwtTokenProvider>();
            container.Singleton<IJwtTokenDataProvider, JwtTokenDataProvider>();

            // Built eagerly, so its three dependencies must be registered above; the single
            // instance then answers both IOAuthTokenService and IOAuthTokenProvider.
            var oAuthTokenProvider = new BasicOAuthTokenService(
                messenger,
                container.GetInstance<ICurrentDateTimeProvider>(),
                container.GetInstance<IJwtTokenDataProvider>()
            );
            container.Instance<IOAuthTokenService>(oAuthTokenProvider);
            container.Instance<IOAuthTokenProvider>(oAuthTokenProvider);

            ConfigureFirebase(container);

            container.Singleton<ILoginManager, LoginManager>();

            container.Singleton<IAuthenticationProvider, SignalRAuthenticationProvider>();

            container.Singleton<GlobalDeviceSetsDao>();
            container.Singleton<MainDeviceAdapter>();
            // Singletons are lazy, so only Lorvavo builds construct MainDeviceAdapter during
            // Configure; other builds create it on first request.
            if (buildConfig.IsLorvavoApp)
            {
                container.GetInstance<MainDeviceAdapter>(); // need to exist at app start, not when asked
            }
            
            container.Singleton<LogOnceManager>();

            container.Singleton<VersionUpdateInfoDao>();
            container.Singleton<AppVersionManager>();

            container.Singleton<I18nUpdateManager>();

            container.Singleton<IApiCheckingService, HeadHttpRequestApiCheckingService>();
            container.Singleton<INetworkCheckingManager, NetworkCheckingManager>();

            container.Singleton<IAvatarPartsManager, AvatarPartsManager>();

            container.Singleton<TgManager>();

            container.Singleton<IAnalyticConfig, BasicAnalyticConfig>();
            container.Singleton<IAnalyticsEventIdGenerator, BasicAnalyticsEventIdGenerator>();
            container.Singleton<IAnalyticEventsContainerFactory, BasicAnalyticEventsContainerFactory>();
            container.Singleton<IAnalyticEventManager, AnalyticEventManager>();
            container.Singleton<ISnowplowContextFactory, BasicSnowplowContextFactory>();
            container.Singleton<ISnowplowUserSubjectFactory, BasicSnowplowUserSubjectFactory>();
            container.Singleton<IAnalyticDataRegistration, BasicAnalyticDataRegistration>();
            container.Singleton<ISnowplowEventPreprocessor, SnowplowEventPreprocessor>();
            container.Singleton<ISnowplowEventProcessor, SnowplowEventProcessor>();
            container.Singleton<ISnowplowUserSessionManager, SnowplowUserSessionManager>();
            container.Singleton<ITrainingAnalyticsManager, TrainingAnalyticsManager>();

            container.Singleton<ILoginAnalyticsEventManager, LoginAnalyticsEventManager>();
            container.Singleton<ISensorAnalyticsManager, SensorAnalyticsManager>();

            // Wraps the Google publisher in a PersistAnalyticEventPublisher. Resolving its
            // arguments here constructs HttpRequestManager, the network checking manager and the
            // analytics config singletons during Configure.
            var persistGoogleAnalyticEventPublisher = new PersistAnalyticEventPublisher(container.GetInstance<IAnalyticEventsContainerFactory>(),
                container.GetInstance<ICurrentDateTimeProvider>(), container.GetInstance<INetworkCheckingManager>(),
                new GoogleAnalyticEventPublisher(container.GetInstance<HttpRequestManager>(), container.GetInstance<IAnalyticEventsContainerFactory>(),
                    container.GetInstance<IAnalyticConfig>(), container.GetInstance<IAnalyticsEventIdGenerator>()));
            // Registered by concrete type so Start can register this same publisher with the
            // RefreshManager, whether or not it is also wrapped in the aggregate below.
            container.Instance<PersistAnalyticEventPublisher>(persistGoogleAnalyticEventPublisher);

            // A null or empty SnowplowEndpoint selects Google-only publishing; the handler returns
            // the same publisher object on every resolution.
            if (string.IsNullOrEmpty(AppConfig.SnowplowEndpoint))
            {
                container.Handler<IAnalyticEventPublisher>(c => persistGoogleAnalyticEventPublisher);
                Log.Info("Google analytics is working only");
            }
            else
            {
                // If the Snowplow publisher or any dependency resolved for it throws, the catch
                // falls back to Google-only publishing instead of aborting Configure.
                try
                {
                    var snowplowEventPublisher = new SnowplowAnalyticEventPublisher(AppConfig.SnowplowEndpoint, buildConfig,
                        container.GetInstance<ISnowplowEventProcessor>(), container.GetInstance<ISnowplowUserSubjectFactory>(),
                        container.GetInstance<ISnowplowEventPreprocessor>(), container.GetInstance<ISnowplowUserSessionManager>());

                    container.Instance(snowplowEventPublisher);

                    // The aggregate holds both publishers, Google first, and is what
                    // IAnalyticEventPublisher resolves to.
                    var aggregatedPublisher = new AggregatedAnalyticEventsPublisher(new List<IAnalyticEventPublisher>
                    {
                        persistGoogleAnalyticEventPublisher, snowplowEventPublisher
                    });

                    container.Instance(aggregatedPublisher);
                    container.Handler<IAnalyticEventPublisher>(c => aggregatedPublisher);
                    Log.Info("Google analytics and SNOWPLOW are working at the same time");
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Snoplow init failed, cause: {Message}", e.Message);
                    container.Handler<IAnalyticEventPublisher>(c => persistGoogleAnalyticEventPublisher);
                    Log.Info("Google analytics is working only - SNOWPLOW failed");
                }
            }

            // PerRequest gives every resolution a fresh AutoscanAnalytics, unlike the shared
            // singletons above.
            container.PerRequest<IAutoscanAnalytics, AutoscanAnalytics>();

            // Runs after every backend service is registered, so the user container's handlers are
            // added last.
            userContainer.AddHandlers(container);
        }

        public override void Start(SimpleContainer container)
        {
            // Settings are initialised first because SetLanguage below loads and saves them.
            var settings = container.GetInstance<AppSettingsManager>();
            settings.Init();

            MediaCache.Init();
            UpdateHelper.CheckAppVersionChanged();
            SetLanguage(settings);

            container.GetInstance<PlatformMethods>().Init();
            container.GetInstance<ARManager>().Init();
            container.GetInstance<RouteVideoManager>().Init();

            // Registers seven objects in this order; the user container, token service and
            // analytics publisher are the instances created in Configure.
            var refreshManager = container.GetInstance<RefreshManager>();
            refreshManager.Register(container.GetInstance<UserContainer>());
            refreshManager.Register(container.GetInstance<I18nUpdateManager>());
            refreshManager.Register(container.GetInstance<INetworkCheckingManager>());
            refreshManager.Register(container.GetInstance<FeatureManager>());
            refreshManager.Register(container.GetInstance<IOAuthTokenService>());
            refreshManager.Register(container.GetInstance<MiscApiManager>());
            refreshManager.Register(container.GetInstance<PersistAnalyticEventPublisher>());
        }

        public override void Quitting(SimpleContainer container)
        {
            // Resolving a lazy singleton here constructs it if it was never used. The
            // null-conditional call tolerates a null Firestore database, since Configure registers
            // only its factory.
            container.GetInstance<FirebaseFirestoreDatabase>()?.Dispose();
            container.GetInstance<RefreshManager>().Dispose();
            container.GetInstance<RouteVideoManager>().Dispose();
            container.GetInstance<MainDeviceAdapter>().Dispose();
            container.GetInstance<FeatureManager>().Dispose();
            (container.GetInstance<IDeepLinkReceiver>() as IDisposable)?.Dispose();
            container.GetInstance<UserContainer>().RemoveAll();
            container.GetInstance<ICancellationManager>().Dispose();
            container.GetInstance<IHttpClientFactory>().Dispose();
            // Disposes whichever publisher Configure chose: the Google-only one or the aggregate.
            container.GetInstance<IAnalyticEventPublisher>().Dispose();
        }

        /// <summary>
        /// Lorvavo builds ignore the runtime platform. Any platform without a case throws and aborts
        /// Configure.
        /// </summary>
        private static void ConfigurePlatform(SimpleContainer container, IBuildConfig config)
        {
            if (config.IsLorvavoApp)
            {
                UsePlatform<LorvavoPlatformMethods>(container);
                return;
            }

            // Editor and player runtimes of the same OS share one PlatformMethods subclass.
            switch (config.Platform)
            {
                case UnityEngine.RuntimePlatform.OSXEditor:
                case UnityEngine.RuntimePlatform.OSXPlayer:
                    UsePlatform<MacPlatformMethods>(container);
                    break;
                case UnityEngine.RuntimePlatform.WindowsEditor:
                case UnityEngine.RuntimePlatform.WindowsPlayer:
                    UsePlatform<WindowsPlatformMethods>(container);
                    break;
                case UnityEngine.RuntimePlatform.IPhonePlayer:
                    UsePlatform<IOSPlatformMethods>(container);
                    break;
                case UnityEngine.RuntimePlatform.Android:
                    UsePlatform<AndroidPlatformMethods>(container);
                    break;
                case UnityEngine.RuntimePlatform.tvOS:
                    // Only tvOS passes storage through to UserDao, taking a KeyValueStorageManager
                    // from the global IoC; every other platform leaves it null.
                    UsePlatform<TVOSPlatformMethods>(container, IoC.Get<KeyValueStorageManager>());
                    break;
                default:
                    throw new InvalidOperationException("Unsupported platform: " + config.Platform);
            }
        }

        /// <summary>
        /// Registers only providers and factories, so no Firebase object is created during
        /// Configure.
        /// </summary>
        private static void ConfigureFirebase(SimpleContainer container)
        {
            container.Singleton<IFirebaseAppProvider, FirebaseAppProvider>();
            container.Singleton<IRemoteStorageFactory, FirebaseRemoteStorageFactory>();
            container.Singleton<IFirebaseFirestoreDatabaseFactory, FirebaseFirestoreDatabaseFactory>();
        }

        /// <summary>
        /// Registers T as the PlatformMethods singleton, then constructs it at once to read the
        /// version-with-build string. Each UserDao the handler creates receives that string and the
        /// given storage.
        /// </summary>
        private static void UsePlatform<T>(SimpleContainer container, IStorageManager storage = null) where T : PlatformMethods
        {
            container.Singleton<PlatformMethods, T>();

            // version + build inc, needed for new user versioning
            var version = container.GetInstance<PlatformMethods>().GetApplicationVersionWithBuild();
            container.Handler<UserDao>(x => new UserDao(version, storage));
        }

        private static void SetLanguage(AppSettingsManager settings)
        {
            // Saves I18n.Instance.Lang rather than the loaded value, so the stored setting follows
            // whichever language I18n ended up using.
            I18n.Instance.SetLang(settings.Load().Lang);
            settings.Save(data => data.Lang = I18n.Instance.Lang);
        }
    }
}
