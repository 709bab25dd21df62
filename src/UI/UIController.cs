/*
 * Acts as the root MonoBehaviour of the UI. On Awake it pulls its services from the IoC container,
 * subscribes itself to the event aggregator, and hooks into deep-link and low-memory events. On
 * Start it builds child controller objects and routes to the first screen. Routing runs through
 * NavigateToStartupScreen, which picks the Lorvavo or regular path and then chooses the login or
 * GDPR, mandatory-data waiting, dashboard, app-updated, welcome or onboarding screen. Logout and
 * several received messages re-enter that routing with no user, while other messages adjust canvas
 * scaling, flash messages and deep-link handling against the screen on top of the
 * ScreensController stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Caliburn.Micro;
using PeldaRia.UI;
using static PeldaRia.UI.UIScreen;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Basic;
using Sydenor.Backend.Common.Messages;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Login;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.AdminDebugView;
using Sydenor.UI.Braze;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Dashboard.Loading;
using Sydenor.UI.DebugBar;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Login;
using Sydenor.UI.Login.Segmentation;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Sounds;
using Sydenor.UI.Training;
using Sydenor.UI.Update;
using Sydenor.UI.Update.New;
using Sydenor.UI.Update.New.Temp;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.Training;
using Sydenor.Utils;
using Sydenor.Utils.LorvaVo;
using PeldaRia.Configurations;
using UnityEngine;
using UnityEngine.Analytics;

namespace Sydenor.UI
{
    /// <summary>
    /// Each IHandle message type listed here is delivered once Awake has subscribed the instance,
    /// and delivery stops when OnDestroy unsubscribes it.
    /// </summary>
    public class UIController :
        MonoBehaviourWithLog,
        IHandle<ApiForceLogoutMessage>,
        IHandle<VideoQualityChangedMessage>,
        IHandle<UIScaleChangedMessage>,
        IHandle<UpdateAvailableMessage>,
        IHandle<UpdateRequiredMessage>,
        IHandle<ServerTimeSynchronizedMessage>,
        IHandle<ScreenAppearedMessage>,
        IHandle<MonitoringLogoutMessage>,
        IHandle<Translation.SelectedLanguageChangedMessage>,
        IHandle<UserManagerDataClearedMessage>
    {
        private IEventAggregator messenger;
        private ILoginManager loginManager;
        private AppSettingsManager appSettingsManager;
        private RouteVideoManager routeVideoManager;
        private ILoggingManager loggingManager;
        private RefreshManager refreshManager;
        private TgManager tgManager;
        private UserContainer userContainer;
        private FeatureManager featureManager;
        private ILowMemoryEventDataCollector lowMemoryEventDataCollector;
        private DeepLinkProcessor deepLinkProcessor;
        private CompAppHub compAppHub;
        private IAnalyticDataRegistration analyticDataRegistration;
        private IUserManager userManager;

        /// <summary>
        /// Both flags are static and read once from AppConfig. ShowOnBoardingSegmentation clears
        /// forceShowOnBoarding and ShowMandatoryDataWaiting clears forceShowMandatoryLoading, so
        /// each forced screen appears only the first time its path is reached.
        /// </summary>
        private static bool forceShowOnBoarding = AppConfig.ForceShowOnBoarding;
        private static bool forceShowMandatoryLoading = AppConfig.ForceShowMandatoryLoading;

        private AppVersionManager updater;

        /// <summary>
        /// Holds the ids returned by PauseAllVideoDownloads when a tvOS build pauses. On resume
        /// each id is resumed and the list is set back to null.
        /// </summary>
        private List<int> pausedVideoDownloads;
        /// <summary>
        /// Created by TryInitBrazeController and destroyed and nulled in Logout, so at most one
        /// controller exists at a time.
        /// </summary>
        private BrazeController brazeController;

        /// <summary>
        /// Created in Start, so every handler that reads Top or pushes screens depends on Start
        /// having run first.
        /// </summary>
        private ScreensController screensController;
        private MyCanvasScaler canvasScaler;
        private FlashMessagesController flashMessagesController;
        private WorkoutFlashMessagesController workoutFlashMessagesController;
        private PlatformMethods platformMethods;

        public GraphicsQualityController GraphicsQualityController { get; private set; }

        public IBuildConfig BuildConfig { get; private set; }

        //! @addtogroup starting_app
        //! @{

        //!
        //! Awake.
        //!
        //! This function will be called when the object gets created. It is always called before all Start functions.
        //! this function should be used to update messaging subscribers.
        //!
        private void Awake()
        {
            // Every service is resolved here because Start calls refreshManager, updater and
            // BuildConfig right away, and Awake runs before any Start.
            loginManager = IoC.Get<ILoginManager>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            routeVideoManager = IoC.Get<RouteVideoManager>();
            messenger = IoC.Get<IEventAggregator>();
            updater = IoC.Get<AppVersionManager>();
            loggingManager = IoC.Get<ILoggingManager>();
            refreshManager = IoC.Get<RefreshManager>();
            tgManager = IoC.Get<TgManager>();
            userContainer = IoC.Get<UserContainer>();
            featureManager = IoC.Get<FeatureManager>();
            BuildConfig = IoC.Get<IBuildConfig>();
            deepLinkProcessor = IoC.Get<DeepLinkProcessor>();
            platformMethods = IoC.Get<PlatformMethods>();
            // The low-memory collector is built here around the analytic event manager rather than
            // resolved, and it is used only by the handler that InitLowMemory registers.
            lowMemoryEventDataCollector = new BasicLowMemoryEventDataCollector(IoC.Get<IAnalyticEventManager>());
            compAppHub = IoC.Get<CompAppHub>();
            analyticDataRegistration = IoC.Get<IAnalyticDataRegistration>();
            userManager = IoC.Get<IUserManager>();
            // The app-start event is sent without being awaited; AsyncCall lets Awake continue at
            // once.
            IoC.Get<IAnalyticEventManager>()
               .CreateAppStartEvent()
               .SendAsync()
               .AsyncCall();

            // Handlers run on the UI thread, which lets them create screens and change canvas
            // settings directly.
            messenger.SubscribeBeginOnUIThread(this);

            deepLinkProcessor.ExternalDeepLinkReceived += DeepLinkProcessorOnExternalDeepLinkReceived;

            var etPlatformType = AppConfig.EditorPlatformType;
            // A non-null editor platform type from AppConfig overrides
            // UIScreen.EditorPlatformType; a null leaves the current value in place.
            UIScreen.EditorPlatformType = etPlatformType ?? UIScreen.EditorPlatformType;
            
            // Must come after BuildConfig is assigned above, since InitLowMemory reads its
            // platform flags.
            InitLowMemory();
            
            // ShowStartUpScreen sets FullScreen on this component, so it has to exist before the
            // first screen is shown.
            GraphicsQualityController = gameObject.AddComponent<GraphicsQualityController>();
            gameObject.AddComponent<Sydenor.Utils.FpsCounter>();
        }


        //!
        //! Start function.
        //!
        //! Start is called before the first frame update.
        //! This function is also called when "RestartOnLoginScreen" function fires.
        //!
        private void Start()
        {
            // Start relies on every field assigned in Awake. It also depends on the user field
            // having been set through SetLoggedUser beforehand, if a user is known.
            refreshManager.Start();
            LogSomeInfo();

            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            canvasScaler = GetComponent<MyCanvasScaler>();
            // AddController gives each controller its own child object stretched over this one.
            // The three fields set here are used later by the message handlers.
            screensController = AddController<ScreensController>("Screens");
            flashMessagesController = AddController<FlashMessagesController>("FlashMessages");
            workoutFlashMessagesController = AddController<WorkoutFlashMessagesController>("WorkoutFlashMessages");

            if (BuildConfig.IsDebug && AppConfig.ShowDebugBar)
            {
                AddController<DebugBarController>("DebugBar");
            }

            // The sounds object gets no RectTransform, unlike the objects made by AddController,
            // because it only carries the SoundsController component.
            var soundsController = new GameObject("Sounds");
            soundsController.transform.parent = transform;
            soundsController.AddComponent<SoundsController>();

            // The inactivity checker only exists in the Lorvavo build in its B2B mode.
            if (BuildConfig.IsLorvavoApp && TgManager.IsB2B())
            {
                var tgInactivityChecker = new GameObject("TgInactivityChecker");
                tgInactivityChecker.transform.parent = transform;
                tgInactivityChecker.AddComponent<TgInactivityChecker>();
            }
            
            Fonts.InitFallbackFonts();

            // The user field is null unless SetLoggedUser ran before Start. A null user sends the
            // regular build to login and the Lorvavo build to its GDPR screen.
            NavigateToStartupScreen(user);
            
            // The update check is not awaited, so the startup screen is already on the stack when
            // it finishes.
            updater.CheckForUpdateAsync(CancellationToken.None).AsyncCall();
        }

        //! @}

        private void OnDestroy()
        {
            // Unsubscribing stops the aggregator from calling handlers on a destroyed object.
            messenger.Unsubscribe(this);
            RenderedRiderModelView.DestroySharedInstanceImmediate();
        }

        /*
         * It seems these handlers are called differently on different platforms, so we just handle both of them.
         */
        protected virtual void OnApplicationFocus(bool focused)
        {
            // Losing focus is reported as inactive (!focused), which matches OnApplicationPause
            // passing pause = true for the same situation.
            analyticDataRegistration.UserSessionActivityChanged(!focused);
            messenger.PublishOnCurrentThread(new ApplicationFocusChangedMessage(focused));
        }

        /// <summary>
        /// Reports session activity, publishes the pause state, forwards it to the hub and then
        /// handles tvOS video downloads.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            analyticDataRegistration.UserSessionActivityChanged(pause);
            messenger.PublishOnCurrentThread(new ApplicationPausedMessage(pause));
            // compAppHub is null after Logout and before the regular path assigns it, hence the
            // null-conditional call.
            compAppHub?.OnApplicationPause(pause);
            OnApplicationPauseTvOs(pause);
        }

        /// <summary>
        /// The logged user that Start passes to NavigateToStartupScreen. Nothing else in this class
        /// reads it.
        /// </summary>
        private LoggedUserInfo user;
        
        /// <summary>
        /// Only takes effect for navigation done in Start, so it has to be called before Start
        /// runs.
        /// </summary>
        public void SetLoggedUser(LoggedUserInfo user)
        {
            this.user = user;
        }

        /// <summary>
        /// Braze setup runs before routing and the admin view is added after it. With a null info,
        /// TryInitBrazeController creates nothing and ShowAdminDebugView returns at once. On the
        /// regular path the async routing may still be awaiting when ShowAdminDebugView runs.
        /// </summary>
        public void NavigateToStartupScreen(LoggedUserInfo info)
        {
            TryInitBrazeController(info);
            
            if (BuildConfig.IsLorvavoApp)
            {
                NavigateStartupScreenLorvavo(info);
            }
            else
            {
                NavigateStartupScreenRegular(info);
            }

            ShowAdminDebugView(info?.Data);
        }

        /// <summary>
        /// Destroying the Braze controller here lets the next login create one for the new user
        /// instead of only logging a mismatch. Routing with null shows login or the GDPR screen,
        /// and then any admin debug view is removed.
        /// </summary>
        public void Logout()
        {
            loginManager.Logout();
            if (brazeController != null)
            {
                brazeController.Destroy();
                brazeController = null;
            }

            // The regular path sets compAppHub again from userContainer on the next login.
            compAppHub = null;

            NavigateToStartupScreen(null);
            HideAdminDebugView();
        }

        private void NavigateStartupScreenLorvavo(LoggedUserInfo userInfo)
        {
            // Any failing precondition or a missing user sends the Lorvavo build to its GDPR
            // screen; there is no separate login screen in this path.
            if (!TgManager.CanStartApp() || userInfo == null)
            {
                ShowLorvavoGdprScreen();
                return;
            }

            // If data is not ready yet, or loading is forced, the waiting screen comes up; its
            // callback calls NavigateToStartupScreen again.
            if (!userContainer.MandatoryDataReady || forceShowMandatoryLoading)
            {
                ShowMandatoryDataWaiting(userInfo);
                return;
            }
            
            ShowDashboard();
        }

        /// <summary>
        /// Because this is async void, NavigateToStartupScreen returns at the first await. The
        /// screens pushed after the await land on top of the dashboard that was already shown.
        /// </summary>
        private async void NavigateStartupScreenRegular(LoggedUserInfo userInfo)
        {
            if (userInfo == null)
            {
                ShowLogin();
                return;
            }
            
            // Restores the hub reference that Logout cleared, before the data-ready check, so
            // pause events reach it even while the waiting screen is shown.
            compAppHub = userContainer.Get<CompAppHub>();

            if (!userContainer.MandatoryDataReady || forceShowMandatoryLoading)
            {
                ShowMandatoryDataWaiting(userInfo);
                return;
            }
            
            // The dashboard goes first. At most one of the app-updated, welcome or onboarding
            // screens is then pushed over it, checked in that order.
            ShowDashboard();
            
            // userManager is resolved again if it is null, so the local-settings check below
            // always has a manager.
            if (userManager == null)
            {
                userManager = IoC.Get<IUserManager>();
            }
            
            if (userManager.GetLocalSettings().ShowAppUpdatedScreen)
            {
                // A null or empty feature list falls through to the welcome and onboarding checks
                // instead of showing an empty screen.
                var features = await updater.GetUpdateFeatureList();
                if (!features.IsNullOrEmpty())
                {
                    ShowAppUpdatedScreen(features);
                    return;
                }
            }

            // A user without AccountSet gets the welcome screen, and the onboarding check is
            // skipped for this pass.
            if (!userInfo.Data.AccountSet)
            {
                ShowWelcomeScreen();
                return;
            }

            // forceShowOnBoarding makes this true even for a user who finished onboarding, until
            // ShowOnBoardingSegmentation clears the flag.
            if (!userInfo.OnBoardingDone || forceShowOnBoarding)
            {
                ShowOnBoardingSegmentation();
            }
        }

        private void ShowAppUpdatedScreen(List<FeatureInfo> features)
        {
            var screen = CreateScreen<AppUpdatedScreenBase, AppUpdatedScreenDesktop, AppUpdatedScreenBase,
                AppUpdatedScreenDesktop
            >();
            // The feature list is handed to the controller before the push, so the screen has its
            // data when it appears.
            screen.Controller.Set(features);
            screensController.Push(screen);
        }

        private void ShowMandatoryDataWaiting(LoggedUserInfo userInfo)
        {
            // Clearing the flag here means the retry through MandatoryDataRetrieved moves on to
            // the dashboard once data is ready.
            forceShowMandatoryLoading = false;
            var screen = CreateScreen<MandatoryDataWaitingScreen, MandatoryDataWaitingScreenWithNavigation,
                MandatoryDataWaitingScreen,
                MandatoryDataWaitingScreenWithNavigation>();
            // On failure the callback re-enters startup with no user, which lands on login (or the
            // GDPR screen in the Lorvavo build).
            screen.ScreenController.MandatoryDataRetrieved = success => { NavigateToStartupScreen(success ? userInfo : null); };

            screensController.Push(screen);
        }

        private void ShowLorvavoGdprScreen()
        {
            // The GDPR screen is pushed onto the current stack without clearing it, unlike
            // ShowStartUpScreen.
            var screen = UIRect.Create<GdprScreenLorvavo>();
            screensController.Push(screen);
        }

        /// <summary>
        /// Without force, the stack is popped to its first screen and reused if that screen is
        /// already a dashboard; only an asset unload is then scheduled. Otherwise a new dashboard
        /// replaces the whole stack. With force, as the language-change handler passes, a fresh
        /// dashboard is always built.
        /// </summary>
        private void ShowDashboard(bool force = false)
        {
            if (!force)
            {
                screensController.PopToFirst();
                if (screensController.Top is DashboardScreenBase)
                {
                    StartCoroutine(UnloadUnusedAssetsInNextFrame());
                    return;
                }
            }

            var screen = CreateScreen<DashboardScreenBase, DashboardScreenDesktop, DashboardScreenMobile,
                DashboardScreenAppleTv>();
            ShowStartUpScreen(screen, true);
        }

        /// <summary>
        /// Nothing is added for a null user or a user that is not an advanced user. A controller
        /// already present is also left alone, found even when inactive thanks to the true
        /// argument, so repeated navigation never adds a second one.
        /// </summary>
        private void ShowAdminDebugView(UserData user)
        {
            if (user == null)
            {
                return;
            }

            if (GetComponentInChildren<AdminDebugViewController>(true) != null)
            {
                return;
            }
            
            if (user.IsAdvancedUser())
            {
                AddController<AdminDebugViewController>("AdminDebugView");
            }
        }

        /// <summary>
        /// The search includes inactive children, so a disabled admin view is removed as well.
        /// </summary>
        private void HideAdminDebugView()
        {
            var adminDebugViewController = GetComponentInChildren<AdminDebugViewController>(true);
            if (adminDebugViewController != null)
            {
                Destroy(adminDebugViewController.gameObject);
            }
        }

        /// <summary>
        /// Passed as the action of the update-available flash message. It starts the app update and
        /// then pushes the update screen over the current stack.
        /// </summary>
        public void ShowUpdateScreen()
        {
            updater.UpdateApp();
            var screen = UIRect.Create<UpdateScreen>();
            screensController.Push(screen);
        }

        private void ShowLogin()
        {
            // On Android the desktop slot uses the no-navigation login variant; every other slot
            // is the same as for the other platforms.
            var screen = BuildConfig.IsAndroid
                ? CreateScreen<LoginScreenBase, LoginScreenDesktopNoNavigation, LoginScreenMobile, LoginScreenAppleTv>()
                : CreateScreen<LoginScreenBase, LoginScreenDesktop, LoginScreenMobile, LoginScreenAppleTv>();

            ShowStartUpScreen(screen, false);
        }

        private void ShowWelcomeScreen()
        {
            var screen = CreateScreen<WelcomeScreenBase, WelcomeScreenDesktop, WelcomeScreenMobile,
                WelcomeScreenAppleTV>();
            screensController.Push(screen);
        }

        private void ShowOnBoardingSegmentation()
        {
            forceShowOnBoarding = false;
            var screen = CreateScreen<SegmentationScreenBase, SegmentationScreenDesktop, SegmentationScreenMobile,
                SegmentationScreenDesktop>();
            screensController.Push(screen);
        }

        /// <summary>
        /// Used for the dashboard (full screen) and login (not full screen), and both replace the
        /// whole stack. The unload is a coroutine that waits one frame, so it runs after the new
        /// screen has been pushed.
        /// </summary>
        private void ShowStartUpScreen(UIScreen screen, bool isFullScreen)
        {
            screensController.Clear();

            // Had to move this line here instead of after second "screensController.Push". It works fine on windows but
            // the app crashed on android side otherwise.
            StartCoroutine(UnloadUnusedAssetsInNextFrame());

            screensController.Push(screen);

            GraphicsQualityController.FullScreen = isFullScreen;
        }

        private void InitLowMemory()
        {
            // The low-memory handler is registered only in the editor and on Android, iOS and
            // tvOS. On other platforms Application.lowMemory is left unhandled here.
            if (BuildConfig.IsEditor || BuildConfig.IsAndroid || BuildConfig.IsIOs || BuildConfig.IsTvOs)
            {
                Application.lowMemory += () =>
                {
                    // data collection is fast and synchronous, so no need to wait for it before running Resources.UnloadUnusedAssets();
                    lowMemoryEventDataCollector
                       .WithCollectedData()
                       .SendAsync()
                       .AsyncCall();
                    
                    // Frees assets that are no longer referenced right after the memory data is
                    // queued for sending.
                    Resources.UnloadUnusedAssets();
                };
            }
        }

        /// <summary>
        /// Either creates and initialises a controller for the user's uid, or, when one already
        /// exists, compares its user id with the current uid.
        /// </summary>
        private void TryInitBrazeController(LoggedUserInfo userInfo)
        {
            // Braze is set up only for a user with a uid, outside the Lorvavo build, with the
            // feature flag on, and when no controller exists yet; an existing controller is kept
            // even if the user changed, and the mismatch is only logged.
            if (string.IsNullOrEmpty(userInfo?.Data?.FirebaseUId) == false
                && BuildConfig.IsLorvavoApp == false
                && featureManager.Contains(FeatureFlag.BrazeIntegration)
                && brazeController == null)
            {
                // The controller object is created under this transform, and Logout destroys it
                // through brazeController.Destroy.
                brazeController = BrazeController.CreateBrazeController(transform);

                var currentConfig = AppConfig.BrazeConfig;
                var brazeSdkSettingsData = new BrazeSdkSettingsData
                {
                    ApiKey           = currentConfig.ApiKey,
                    SdkEndpoint      = currentConfig.SdkEndpoint,
                    Localization     = I18n.Instance.Lang,
                    MinTriggerInterval  = currentConfig.MinTriggerInterval,
                    EnableLogging    = currentConfig.EnableLogging
                };
                
                brazeController.Initialize(brazeSdkSettingsData, userInfo.Data.FirebaseUId);
                return;
            }
            
            if (brazeController != null)
            {
                // For example, after a login with a different uid where Logout did not run, the
                // ids differ and only an error is logged; the old controller stays in use.
                if (brazeController.BrazeUserId.Equals(userInfo?.Data?.FirebaseUId) == false)
                {
                    log.Error("There is already created BrazeController, but it's Braze user id does not match Braze user id of currently logged user.");
                }
            }
        }


        private void LayoutWorkoutFlashMessages()
        {
            // The null check covers messages that arrive before Start has created the controller.
            if (workoutFlashMessagesController != null)
            {
                workoutFlashMessagesController.SetPositionAndLayout();
            }
        }

        /// <summary>
        /// The alpha is 0.88 when a training screen sits below the given screen in the stack, and 1
        /// otherwise. For a stack of Dashboard (0), Training (1) and Settings (2), Settings gets
        /// trainingIdx 1 &lt; 2, so 0.88. The training screen itself gets 1 &lt; 1 false, so 1. A
        /// screen not in the stack gets index -1, so 1. Only the first training screen found
        /// counts.
        /// </summary>
        private void CheckTrasparentBackground(UIScreen screen)
        {
            var baseScreen = screen as BaseScreen;
            if (baseScreen == null)
            {
                return;
            }

            var screens     = screensController.Screens;
            var trainingIdx = screens.FindIndex(s => s is BaseTrainingScreen);
            var screenIdx   = screens.IndexOf(screen);
            var transparent = trainingIdx != -1 && trainingIdx < screenIdx;
            baseScreen.SetBackgroundImageAlpha(transparent ? 0.88f : 1f);
        }

        /// <summary>
        /// Runs only outside the editor. Any exception while reading disk space, system info or the
        /// fill-rate estimate is discarded, and the lines logged before it are kept.
        /// </summary>
        private void LogSomeInfo()
        {
            if (BuildConfig.IsEditor)
            {
                return;
            }

            try
            {
                var dirtyMemStr = FilesystemUtils.GetFreeSpace(AppConfig.DataDir).FormatMemory();
                log.Info($"Available disk space data dir ({AppConfig.DataDir}): {dirtyMemStr}");
                dirtyMemStr = FilesystemUtils.GetFreeSpace(AppConfig.LargeDataDir).FormatMemory();
                log.Info($"Available disk space large data dir ({AppConfig.LargeDataDir}): {dirtyMemStr}");
                log.Info($"VRAM: {SystemInfo.graphicsMemorySize}, " +
                         $"CPUs: {SystemInfo.processorCount}, " +
                         $"shaderLevel: {SystemInfo.graphicsShaderLevel}");

                var pfr = GraphicsQuality.GetEstimatedPixelFillrate();
                log.Info($"Estimated pixel fillrate: {pfr}");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The new child gets a unit scale and anchors from (0,0) to (1,1) with a zero size delta,
        /// so it fills its parent rect exactly before T is added.
        /// </summary>
        private T AddController<T>(string name) where T : Component
        {
            var def = new GameObject(name) { transform = { parent = transform, localScale = Vector3.one } };
            var rt = def.AddComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0, 0);
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 1);
            rt.sizeDelta = new Vector2(0, 0);

            return def.AddComponent<T>();
        }

        /// <summary>
        /// The reference height becomes the portrait or default height divided by the top screen's
        /// ScreenScale; a scale of 0 is treated as 1. With height matching set by the
        /// ScreenAppeared handler, a ScreenScale of 2 halves the reference height, which makes the
        /// UI about twice as large. Only y changes and x keeps its current value.
        /// </summary>
        private void UpdateUIScale()
        {
            var baseScreen = screensController.Top as BaseScreen;
            if (baseScreen == null)
            {
                // this is possible only when change lang is pressed on login screen
                // we have dup event in NoScreensDefaultScreen when login screen is not visible
                return;
            }

            var newRefResolution = canvasScaler.referenceResolution;
            var defaultHeight =
                baseScreen.Orientation == ScreenOrientation.Portrait ? UIUtils.PortraitHeight : UIUtils.DefaultHeight;
            newRefResolution.y = defaultHeight / (baseScreen.ScreenScale == 0f ? 1f : baseScreen.ScreenScale);
            canvasScaler.referenceResolution = newRefResolution;
        }

        #region Received messages

        /// <summary>
        /// Reloads the settings and records the current video quality as logging metadata under
        /// PreferredQuality.
        /// </summary>
        void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message)
        {
            var settings = appSettingsManager.Load();
            loggingManager.SetUserMetadata("PreferredQuality", settings.VideoQuality.ToString());
        }

        /// <summary>
        /// An invalid-client logout always removes the remembered login and logs out, whichever
        /// user the message names. Any other forced logout applies only when the message's user id
        /// matches the logged user, and is otherwise ignored after the analytics event.
        /// </summary>
        void IHandle<ApiForceLogoutMessage>.Handle(ApiForceLogoutMessage message)
        {
            if (message.InvalidClient)
            {
                Analytics.CustomEvent("NotSupportedClient");
                loginManager.RemoveRememberMe(message.UserId);
                Logout();
                FlashMessageFactory
                   .CreateError(I18n.Other.Get("loginInvalidAppVersion"), FlashMessageLocation.Bottom, 6)
                   .Show();
                return;
            }

            Analytics.CustomEvent("ApiLogout");
            if (loginManager.LoggedUserId != message.UserId)
            {
                return;
            }

            loginManager.RemoveRememberMe(message.UserId);
            Logout();
            FlashMessageFactory
               .CreateError(I18n.Other.Get("apiForceLogout"), FlashMessageLocation.Bottom, 6)
               .Show();
        }

        /// <summary>
        /// The IsLogged check keeps a logout message from re-routing the app when no user is logged
        /// in.
        /// </summary>
        void IHandle<MonitoringLogoutMessage>.Handle(MonitoringLogoutMessage message)
        {
            if (loginManager.IsLogged)
            {
                Logout();
            }
        }

        void IHandle<UIScaleChangedMessage>.Handle(UIScaleChangedMessage message)
        {
            UpdateUIScale();
        }

        /// <summary>
        /// Only Windows and macOS builds show the notice, and never while a training screen is on
        /// top. The message is kept so HideUpdaterFlashMessage can close it later.
        /// </summary>
        void IHandle<UpdateAvailableMessage>.Handle(UpdateAvailableMessage message)
        {
            if (BuildConfig.IsOsx || BuildConfig.IsWin)
            {
                if (!(screensController.Top is BaseTrainingScreen))
                {
                    updaterFlashMessage = FlashMessageFactory.CreateUpdateAvailableMessage(ShowUpdateScreen,
                        message.UpdateInfo);
                    updaterFlashMessage.Show();
                }
            }
        }

        /// <summary>
        /// Holds the latest update-available message, and is replaced each time a new one is shown.
        /// </summary>
        private UpdaterFlashMessage updaterFlashMessage;

        public void HideUpdaterFlashMessage()
        {
            if (updaterFlashMessage != null)
            {
                updaterFlashMessage.Hide();
            }
        }

        /// <summary>
        /// Logging out routes to the startup screen with no user.
        /// </summary>
        void IHandle<UpdateRequiredMessage>.Handle(UpdateRequiredMessage message)
        {
            Logout();
        }

        /// <summary>
        /// Warns when the server offset is over 55 minutes either way. An offset of -60 minutes
        /// gives 60 &gt; 55 and shows the warning, while exactly 55 does not.
        /// </summary>
        void IHandle<ServerTimeSynchronizedMessage>.Handle(ServerTimeSynchronizedMessage message)
        {
            if (Math.Abs(message.Offset.TotalMinutes) > 55)
            {
                FlashMessageFactory
                   .CreateWarning(I18n.Other.Get("netMultiplayerIncorrectTime"), FlashMessageLocation.Bottom, 6)
                   .Show();
            }
        }


        /// <summary>
        /// Workout screens hide the regular flash messages, use a 1600x900 reference on the macOS
        /// player or 1920x1080 elsewhere, and match width. TempBaseScreen screens only set
        /// 1920x1080 and leave the match value as it was. All other screens hide workout messages,
        /// use 1024x768 matched to height, and then apply UpdateUIScale.
        /// </summary>
        void IHandle<ScreenAppearedMessage>.Handle(ScreenAppearedMessage message)
        {
            // Since && binds tighter than ||, ShownFromWorkouts is checked only for
            // training-loading screens.
            if (message.Screen is BaseWorkoutScreen ||
                message.Screen is WorkoutTrainingScreenBase ||
                message.Screen is TrainingLoadingScreenBase tls && tls.ShownFromWorkouts)
            {
                flashMessagesController.HideAllMessagesWithoutDelay();

                if (Application.platform == RuntimePlatform.OSXPlayer)
                {
                    canvasScaler.referenceResolution = new Vector2(1600, 900);
                }
                else
                {
                    canvasScaler.referenceResolution = new Vector2(1920, 1080);
                }

                canvasScaler.matchWidthOrHeight = 0f;
            }
            else if (message.Screen is TempBaseScreen)
            {
                canvasScaler.referenceResolution = new Vector2(1920, 1080);
            }
            else
            {
                workoutFlashMessagesController.HideAllMessagesWithoutDelay();
                canvasScaler.referenceResolution = new Vector2(1024, 768);
                canvasScaler.matchWidthOrHeight = 1f;
                UpdateUIScale();
            }

            // ForceUpdate applies the new scaler values before the workout flash messages are laid
            // out and the background alpha is set.
            canvasScaler.ForceUpdate();

            LayoutWorkoutFlashMessages();
            CheckTrasparentBackground(message.Screen);

            // A screen that appears without being pushed is treated as revealed by a pop, so
            // assets left by the removed screen are unloaded.
            if (!message.Pushed)
            {
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Waits one frame and then unloads, so that a screen just pushed or removed has taken
        /// effect first.
        /// </summary>
        private IEnumerator UnloadUnusedAssetsInNextFrame()
        {
            yield return null;
            Resources.UnloadUnusedAssets();
        }

        //!
        //! @fn Update.
        //!
        //! Catches opened deep links
        //!
        private void Update()
        {
            // Polls every frame while a user is logged in. A link stays pending until
            // ProcessPendingDeepLinkForScreen processes or discards it, so screens that leave it
            // pending make it retry on later frames.
            if (loginManager.IsLogged && deepLinkProcessor.HasPendingDeepLink)
            {
                ProcessPendingDeepLinkForScreen();
            }
        }
        //! @}

        private void DeepLinkProcessorOnExternalDeepLinkReceived(Uri obj)
        {
            // With no user logged in, only the window is brought forward, and any link still
            // pending is picked up by Update after login.
            if (loginManager.IsLogged)
            {
                ProcessPendingDeepLinkForScreen();
                return;
            }
            
            platformMethods?.BringAppWindowToFront();
        }

        private void OnApplicationPauseTvOs(bool pause)
        {
            // Download pausing and resuming applies only to tvOS builds.
            if (!BuildConfig.IsTvOs)
            {
                return;
            }

            if (pause)
            {
                pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();
            }
            else if(pausedVideoDownloads != null)
            {
                // Resume calls are started without being awaited, one for each id paused earlier.
                foreach (var id in pausedVideoDownloads)
                {
                    routeVideoManager.ResumeVideoDownloadAsync(id);
                }
                pausedVideoDownloads = null;
            }
        }

        /// <summary>
        /// Dashboard: the link is processed, the window is brought to front if that succeeds, and
        /// the link is then discarded either way. Waiting and login screens leave it pending for a
        /// later frame. The listed onboarding, profile, device and training screens drop it. Any
        /// other screen pops the stack to its first screen, and the next Update tries again against
        /// that screen.
        /// </summary>
        private void ProcessPendingDeepLinkForScreen()
        {
            var currentScreenController = screensController.Top.GetController();
            switch (currentScreenController)
            {
                case DashboardScreenController _:
                    if (deepLinkProcessor.ProcessPendingDeepLink())
                    {
                        platformMethods?.BringAppWindowToFront();
                    }

                    deepLinkProcessor.DiscardPendingDeepLink();
                    break;

                case MandatoryDataWaitingScreenController _:
                case LoginScreenController _:
                    break;

                case WelcomeScreenController _:
                case EditUserProfileScreenController _:
                case SegmentationScreenController _:
                case DeviceAutomaticConnectionScreenController _:
                case TrainingScreenController _:
                case WorkoutTrainingScreenController _:
                    deepLinkProcessor.DiscardPendingDeepLink();
                    break;

                default:
                    screensController.PopToFirst();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the dashboard with force, so a new dashboard replaces the stack even if one is
        /// already at the bottom.
        /// </summary>
        void IHandle<Translation.SelectedLanguageChangedMessage>.Handle(Translation.SelectedLanguageChangedMessage message)
        {
            ShowDashboard(true);
        }

        /// <summary>
        /// Clearing the user manager's data logs the user out and returns to the startup screen.
        /// </summary>
        void IHandle<UserManagerDataClearedMessage>.Handle(UserManagerDataClearedMessage managerDataClearedMessage)
        {
            Logout();
        }
        #endregion
    }
}
