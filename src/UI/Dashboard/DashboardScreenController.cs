/*
 * Runs the dashboard screen. Awake resolves its managers from the Caliburn.Micro IoC container,
 * and Start and OnAppear fill the view with user, coin, career and subscription data. Update
 * handles tutorial setup, the Bluetooth permission prompt, online-race refresh and server-time
 * resync. Route, event, workout, instant-ride and trial-challenge starts come from buttons,
 * companion-app actions and deep links, and all of them end in CheckAndShowTrainingScreen or
 * CheckAndShowWorkoutTrainingScreen. Those two flows share one cancellation token source and one
 * loading screen, which lets only one start run at a time. The IHandle handlers keep the view in
 * step with refreshed data, and product-news dialogs come from the Braze controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Coins;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.ChangeRoute;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.Event.StartList;
using Sydenor.UI.Dashboard.Loading;
using Sydenor.UI.Dashboard.RideModeSelection;
using Sydenor.UI.Factories;
using Sydenor.UI.Menu;
using Sydenor.UI.Spectator;
using Sydenor.UI.Subscription;
using Sydenor.UI.Training;
using Sydenor.UI.UserProfile;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.UI.Workout.Training;
using Sydenor.UI.Workout.WorkoutDetail;
using Sydenor.UI.Braze;
using Sydenor.UI.Braze.Data;
using PeldaRia.Utils.Clocks;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI.Dashboard.Event;
using Sydenor.Backend.Utils.Threading;
using Sydenor.ABTesting;
using PeldaRia.Utils;

namespace Sydenor.UI.Dashboard
{
    /// <summary>
    /// Each IHandle interface is a message this screen reacts to. Several handlers check
    /// IsDestroyed first, so a message that arrives after teardown never touches the view.
    /// </summary>
    public class DashboardScreenController : AppScreenController, 
                                             IHandle<UserRefreshedMessage>,
                                             IHandle<RouteDetailRefreshedMessage>,
                                             IHandle<MonitoringSelectOnlineRaceMessage>,
                                             IHandle<CareerLevelsRefreshedMessage>,
                                             IHandle<BrazeInAppMessageReceivedMessage>, 
                                             IHandle<CompAppConnectionMessage>, 
                                             IHandle<CompAppActionMessage<CompAppStartTrainingSessionAction>>,
                                             IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>,
                                             IHandle<CompAppActionMessage<CompAppSnapshotUploadData>>,
                                             IHandle<BaseSydenorDeepLinkMessage>,
                                             IHandle<RouteSelectedMessage>,
                                             IHandle<StartNextRideMessage>,
                                             IHandle<UserSubscriptionUpdatedMessage>, 
                                             IHandle<CoinsUpdatedMessage>
    {
        // max 1 refresh per 15 minutes
        private const float OnlineRacesAutoRefreshInterval = 900f;
        /// <summary>
        /// Minimum time in seconds between Bluetooth permission checks in Update. With 1f,
        /// CheckLocationPermission runs at most about once a second while
        /// ShouldCheckLocationPermission holds.
        /// </summary>
        private const float LocationPermissionCheckInterval = 1f;
        /// <summary>
        /// Route id that StartTrainingTutorial puts into its preset settings.
        /// </summary>
        private const int TutorialRouteId = 93394;
        
        /// <summary>
        /// Update restarts server time synchronization once the current sync expires in less than
        /// 10 minutes. This check runs only while OnlineRacesDashboardViewController is set.
        /// </summary>
        private static readonly TimeSpan SyncTimeRefreshTrigger = TimeSpan.FromMinutes(10);

        private IUserManager userManager;
        private RouteManager routeManager;
        private ARManager arManager;
        private IAvatarInfoManager avatarInfoManager;
        private IAssetInstanceManager assetInstanceManager;
        private IOnboardingManger onboardingManger;
        private CareerManager careerManager;
        private ICoinsManager coinsManager;
        private SydenorComUrlProvider urlProvider;
        private WorkoutManager workoutManager;
        private ISignalRAppStateProvider signalRAppStateProvider;
        private CompAppHub compAppHub;
        private DeepLinkProcessor deepLinkProcessor;
        private ILiveSegmentManager liveSegmentManager;
        private ABTestingManager abTestingManager;
        private IAnalyticEventManager analyticEventManager;
        private ITrainingAnalyticsManager trainingAnalyticsManager;
        private ISessionSnapshotManager sessionSnapshotManager;
        private ITrialChallengeManager trialChallengeManager;
        private IChallengeManager challengeManager;
        private DeviceSetManager deviceSetManager;
        private EventManager eventManager;
        private IUserSubscriptionManager userSubscriptionManager;
        private InAppSubscriptionPurchaseAnalytics inAppSubscriptionPurchaseAnalytics;
        private PlatformMethods platformMethods;
        
        /// <summary>
        /// RefreshOnlineRaces stamps this before it calls the controller. The 900-second
        /// auto-refresh interval is therefore counted from the last attempt, whether or not that
        /// attempt succeeded.
        /// </summary>
        public TimeSpan LastRefreshOnlineRacesAttempt { get; set; }
        public DashboardScreenBase View { get; private set; }
        /// <summary>
        /// Assigned from outside this class. While it is null, Update skips both the online-race
        /// refresh and the time sync, and RefreshOnlineRaces does nothing.
        /// </summary>
        public EventsDashboardViewController OnlineRacesDashboardViewController { get; set; }

        /// <summary>
        /// Non-null only while the missing-permission warning is on screen. CheckLocationPermission
        /// uses it to avoid showing a second copy and to know what to hide once permission is
        /// granted.
        /// </summary>
        private UIFlashMessage permissionFlashMessage;
        /// <summary>
        /// Set by TutorialCompleted so that InitTutorial neither rebuilds nor reactivates the
        /// tutorial in later frames. Only StartDashboardTutorial clears it again.
        /// </summary>
        private bool tutorialFinished;
        private BrazeController brazeController;
        /// <summary>
        /// Makes Update ask for Bluetooth permission only once, on the first frame after the
        /// dashboard layout completes.
        /// </summary>
        private bool locationPermissionRequested;
        /// <summary>
        /// Time of the last CheckLocationPermission call. It starts at zero and is compared in
        /// Update against LocationPermissionCheckInterval.
        /// </summary>
        private TimeSpan lastPermissionCheck = TimeSpan.Zero;

        /// <summary>
        /// Set by SetRoute. It stays 0 until a route is chosen, and StartTraining, StartJustRide,
        /// StartWatching and the EventData overload of CheckAndShowTrainingScreen all read it.
        /// </summary>
        private int currentRouteId;
        /// <summary>
        /// Written by SetRouteDetail and after a successful training preparation. The
        /// RouteDetailRefreshedMessage handler reads it to hold back a download error when the
        /// current route's detail is already present.
        /// </summary>
        private RouteDetailData lastRouteDetail;

        /// <summary>
        /// Copy of the active source's token. ReleaseStartCancellationTokenSource resets it to
        /// CancellationToken.None.
        /// </summary>
        private CancellationToken startCancellationToken;
        /// <summary>
        /// A non-null value means a training start is in progress, and both start flows refuse a
        /// second start until ReleaseStartCancellationTokenSource nulls it.
        /// </summary>
        private CancellationTokenSource startCancellationTokenSource;

        /// <summary>
        /// At most one loading screen exists at a time. ShowLoadingScreen does nothing while this
        /// is set, and HideLoadingScreen nulls it when it closes the screen.
        /// </summary>
        private TrainingLoadingScreenBase loadingScreen;
        private HttpRequestManager requestManager;

        public Uri CachedDeepLink;
        
        /// <summary>
        /// Gate for showing a product-news dialog. brazeController is checked first because Start
        /// assigns it, so the property stays false until Start has run or when no BrazeController
        /// is found.
        /// </summary>
        public bool CanDisplayProductNews
        {
            // The checks on IsProgressIndicatorDisplayed and IsProductNewsViewDisplayed keep a
            // news dialog from appearing over a progress indicator or over another news dialog.
            get
            {

                return brazeController != null && brazeController.IsBrazeSupported &&
                       (View.Tutorial == null || !View.Tutorial.Active) &&
                       userManager.GetUser().DashboardTutorialCompleted &&
                       View.IsOnTop &&
                       !View.IsProgressIndicatorDisplayed &&
                       !View.IsProductNewsViewDisplayed;
            }
        }

        /// <summary>
        /// A primary-button URI that the deep-link processor supports is handled inside the app,
        /// and any other URI opens in the browser. The click is logged even when the button has no
        /// URI.
        /// </summary>
        public void ProductNewsDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            if (dialog.ViewModel is ProductNewsDialogViewModel productNewsDialogViewModel)
            {
                var uri = productNewsDialogViewModel.PrimaryButton.ActionUri;
                if (uri != null)
                {
                    if (deepLinkProcessor.IsSupportedDeepLink(uri))
                    {
                        deepLinkProcessor.ProcessDeepLink(uri);
                    }
                    else
                    {
                        UIUtils.OpenUrl(uri);
                    }
                }
                
                brazeController.LogInAppMessageButtonClick(productNewsDialogViewModel.InAppMessage, productNewsDialogViewModel.InAppMessage.GetPrimaryButton());
            }
        }

        /// <summary>
        /// Same steps as the primary handler, but it uses the secondary button's URI and logs the
        /// secondary button click.
        /// </summary>
        public void ProductNewsDialogOnSecondaryButtonClick(MarketingDialogBase dialog)
        {
            if (dialog.ViewModel is ProductNewsDialogViewModel productNewsDialogViewModel)
            {
                var uri = productNewsDialogViewModel.SecondaryButton.ActionUri;
                if (uri != null)
                {
                    if (deepLinkProcessor.IsSupportedDeepLink(uri))
                    {
                        deepLinkProcessor.ProcessDeepLink(uri);
                    }
                    else
                    {
                        UIUtils.OpenUrl(uri);
                    }
                }
                
                brazeController.LogInAppMessageButtonClick(productNewsDialogViewModel.InAppMessage, productNewsDialogViewModel.InAppMessage.GetSecondaryButton());
            }
        }

        /// <summary>
        /// Removes the in-app message from the Braze controller once its dialog closes. Nothing
        /// happens for dialogs of other view-model types.
        /// </summary>
        public void ProductNewsDialogOnClosed(MarketingDialogBase dialog)
        {
            if (dialog.ViewModel is ProductNewsDialogViewModel productNewsDialogViewModel)
            {
                brazeController.RemoveInAppMessage(productNewsDialogViewModel.InAppMessage);
            }
        }

        /// <summary>
        /// The primary button of the limited-access dialog goes through the same platform routing
        /// as the buy-now action.
        /// </summary>
        public void LimitedAccessDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            ShowSubscriptionByPlatform();
        }

        /// <summary>
        /// Either callback may be null. Exactly one of them is invoked, chosen by
        /// apiResult.Success, after the activation request completes.
        /// </summary>
        public async void ReturningUserBonusDialogOnPrimaryButtonClick(Action onSuccess, Action onFail)
        {
            var apiResult = await userSubscriptionManager.TryActivateReturningUserBonus();
            if (apiResult.Success)
            {
                onSuccess?.Invoke();
            }
            else
            {
                onFail?.Invoke();
            }
        }

        #region Lifecycle

        /// <summary>
        /// Resolves every dependency before Start, OnAppear and Update run, because those methods
        /// use the managers and View without null checks.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            SetCrashHandlerScreenName("dashboard");
            userManager = IoC.Get<IUserManager>();
            routeManager = IoC.Get<RouteManager>();
            arManager = IoC.Get<ARManager>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            onboardingManger = IoC.Get<IOnboardingManger>();
            careerManager = IoC.Get<CareerManager>();
            liveSegmentManager = IoC.Get<ILiveSegmentManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();

            View = GetComponent<DashboardScreenBase>();

            eventManager = IoC.Get<EventManager>();
            platformMethods = IoC.Get<PlatformMethods>();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            workoutManager = IoC.Get<WorkoutManager>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            compAppHub = IoC.Get<CompAppHub>();
            deepLinkProcessor = IoC.Get<DeepLinkProcessor>();
            trialChallengeManager = IoC.Get<ITrialChallengeManager>();
            challengeManager = IoC.Get<IChallengeManager>();
            abTestingManager = IoC.Get<ABTestingManager>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            trainingAnalyticsManager = IoC.Get<ITrainingAnalyticsManager>();
            coinsManager = IoC.Get<ICoinsManager>();
            requestManager = IoC.Get<HttpRequestManager>();

            sessionSnapshotManager = IoC.Get<ISessionSnapshotManager>();
            
            // Sets the logging metadata "training" to "NO" while the dashboard is active.
            loggingManager.SetUserMetadata("training", "NO");
            deviceSetManager.UpdateCrashReports();
            // Created once per controller and reused by PurchaseSubscription, which records the
            // outcome on it and sends it.
            inAppSubscriptionPurchaseAnalytics = new InAppSubscriptionPurchaseAnalytics(IoC.Get<IAnalyticEventManager>());
        }

        /// <summary>
        /// The view is filled after base.Start. The returning-user bonus dialog is offered only
        /// here, not when the screen reappears.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            
            UpdateLorvavoUserData();

            View.ShowRouteDashboard(false);
            View.SetUserData(userManager.GetUser(), coinsManager.GetBalance());
            View.SetCareerData(careerManager.GetCurrentMainLevel(), GetCareerLevel());
            View.LayoutUserViewChildrenIfNeeded();
            // FindObjectOfType can return null. CanDisplayProductNews then stays false and no news
            // dialog is shown.
            brazeController = FindObjectOfType<BrazeController>();
            CheckReturningUserBonusAvailable();
            CheckNewInAppMessage();

            // Runs without being awaited. CheckAndSetSubscriptionAsync catches its own errors and
            // falls back to the saved subscription.
            CheckAndSetSubscriptionAsync().AsyncCall();
        }

        /// <summary>
        /// The flag is set before the tutorial is saved so that InitTutorial does not start it
        /// again on the next frame. The in-app message check runs last because the tutorial held
        /// product news back.
        /// </summary>
        public async void TutorialCompleted()
        {
            tutorialFinished = true;
            var dashboardScreenMobile = View as DashboardScreenMobile;
            dashboardScreenMobile?.ResetRouteDashboardScroll();

            onboardingManger.SaveDashboardTutorialCompleted();
            CheckNewInAppMessage();
        }
        
        /// <summary>
        /// Lorvavo builds only. The user is saved only when gender or unit system differs from
        /// the Lorvavo values.
        /// </summary>
        private void UpdateLorvavoUserData()
        {
            if (!BuildConfig.IsLorvavoApp) return;
            
            // The lambda changes the user data in place and returns true only when a field
            // differed, so SaveIf gets a false result when nothing changed.
            userManager.SaveIf(data =>
            {
                var hasChanged = false;
                if(data.Gender != TgManager.UserGender()){
                    data.Gender = TgManager.UserGender();
                    hasChanged = true;
                }
                if (data.UnitSystem != TgManager.UserUnits())
                {
                    data.UnitSystem = TgManager.UserUnits();
                    hasChanged = true;
                }
                return hasChanged;
            });
        }

        /// <summary>
        /// The in-app message check and the subscription refresh run on every appearance. The full
        /// view refresh below runs only when pushed is false.
        /// </summary>
        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);
            CheckNewInAppMessage();
            
            CheckAndSetSubscriptionAsync().AsyncCall();

            // PUSH case
            if (pushed)
            {
                return;
            }

            RefreshOnlineRaces();
            
            // The cast yields null on non-desktop views, so the ?. calls are skipped there.
            var dashboardScreenDesktop = View as DashboardScreenDesktop;
            dashboardScreenDesktop?.Navigation.Deselect();
            dashboardScreenDesktop?.UpdateNavigation();
            View.SetUserData(userManager.GetUser(), coinsManager.GetBalance());
            View.SetCareerData(careerManager.GetCurrentMainLevel(), GetCareerLevel());
            View.ResetChallenges();
            View.RefreshDashboardView();
            View.UpdateDashboardView();
            View.UpdateDashboardOnAppear();
        }

        /// <summary>
        /// Losing focus does nothing. Regaining focus refreshes online races and the dashboard
        /// view.
        /// </summary>
        public override void OnFocus(bool focused)
        {
            base.OnFocus(focused);
            if (focused)
            {
                RefreshOnlineRaces();
                View.UpdateDashboardView();
            }
        }

        /// <summary>
        /// Runs every frame, in this order: tutorial setup, a one-time Bluetooth permission request
        /// after layout, online-race and time-sync refresh, then the throttled permission check.
        /// </summary>
        protected void Update()
        {
            InitTutorial();

            // Waits until DashboardLayoutComplete so that the system prompt does not appear before
            // the dashboard has been laid out.
            if (!locationPermissionRequested && View.DashboardLayoutComplete)
            {
                platformMethods.AskBluetoothPermission();
                locationPermissionRequested = true;
            }

            if (OnlineRacesDashboardViewController != null)
            {
                // check need to autorefresh online races
                if (Clock.SecondsSince(LastRefreshOnlineRacesAttempt) > OnlineRacesAutoRefreshInterval)
                {
                    RefreshOnlineRaces();
                }

                // check need to autorefresh server time sync
                if (eventManager.ServerTimeSynchronizationExpiresIn < SyncTimeRefreshTrigger)
                {
                    eventManager.StartServerTimeSynchronization();
                }
            }

            // All three conditions must hold. With a 1-second interval, a visible dashboard checks
            // permission at most about once per second.
            if (View.ActiveInHierarchy &&
                platformMethods.ShouldCheckLocationPermission() &&
                Clock.SecondsSince(lastPermissionCheck) > LocationPermissionCheckInterval)
            {
                CheckLocationPermission();
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Pushes the menu screen on top of the dashboard.
        /// </summary>
        public void ShowMenu()
        {
            var menuScreen = UIRect.Create<MenuScreen>();
            ScreensController.Push(menuScreen);
        }

        /// <summary>
        /// Reads the UI scale from the local settings each time it is called. Nothing is cached.
        /// </summary>
        public float GetUIScale() => userManager.GetLocalSettings().UIScale;

        /// <summary>
        /// The four type arguments are the base screen type and its per-platform variants. Here the
        /// desktop type fills the last slot, while CreateAndInitTrainingScreen puts
        /// TrainingScreenAppleTv there.
        /// </summary>
        public void ShowChangeRoute()
        {
            var screen = UIScreen.CreateScreen<ChangeRouteScreenBase, ChangeRouteScreenDesktop, ChangeRouteScreenMobile, ChangeRouteScreenDesktop>();
            ScreensController.Push(screen);
        }

        public void ShowWorkouts()
        {
            var screen = UIScreen.CreateScreen<SelectWorkoutScreenBase, SelectWorkoutScreenDesktop, SelectWorkoutScreenMobile, SelectWorkoutScreenDesktop>();
            ScreensController.Push(screen);
        }

        /// <summary>
        /// An id that workoutManager does not know returns silently, without pushing a screen.
        /// </summary>
        public void ShowWorkoutDetail(int workoutId)
        {
            var managerWorkout = workoutManager.GetWorkout(workoutId);
            if (managerWorkout == null)
            {
                return;
            }
            var screen = UIScreen.CreateScreen<WorkoutDetailScreenBase, WorkoutDetailScreenDesktop, WorkoutDetailScreenMobile, WorkoutDetailScreenDesktop>();
            screen.Controller.Set(managerWorkout);
            ScreensController.Push(screen);
        }

        // Open devices screen and stay here
        public void ShowDevicesScreen()
        {
            // Passes false so that pairing devices here never leads into a training start.
            ShowDevicesScreen(false);
        }

        /// <summary>
        /// Reads the companion-app connection state straight from the hub.
        /// </summary>
        public CompAppState GetCompAppState() => compAppHub.CompAppConnectionState;

        #endregion

        #region Private

        /// <summary>
        /// A null message shows nothing. The impression is logged only after the dialog has been
        /// handed to the view.
        /// </summary>
        private void ShowInAppMessageDialog(InAppMessageData data)
        {
            if (data == null) return;

            var dialogViewModel = new ProductNewsDialogViewModel(data);
            View.ShowProductNewsDialog(dialogViewModel);
            brazeController.LogInAppMessageImpression(dialogViewModel.InAppMessage);
        }

        /// <summary>
        /// Runs every frame, so each branch happens at most once. The first creates and lays out
        /// the tutorial. On a later frame, the second activates it and advances to its first step.
        /// Never runs in Lorvavo builds.
        /// </summary>
        private void InitTutorial()
        {
            if (BuildConfig.IsLorvavoApp) return;
            
            if (!userManager.LoggedUserInfo().DashboardTutorialCompleted &&
                View.Tutorial == null &&
                !tutorialFinished &&
                View.DashboardLayoutComplete)
            {
                View.InitTutorial();
                View.NeedsLayoutChildren = true;
                View.LayoutChildrenIfNeeded();
            }
            else if (View.Tutorial != null && !View.Tutorial.Active && !tutorialFinished)
            {
                View.Tutorial.Active = true;
                View.Tutorial.Controller.NextStep();
            }
        }

        /// <summary>
        /// If any source device is paired, the paired-devices screen opens and startTrainingAfter
        /// is ignored. Otherwise autoscan opens. When startTrainingAfter is true,
        /// trainingPrepareSettings must not be null, because its Tutorial flag is read.
        /// </summary>
        private void ShowDevicesScreen(bool startTrainingAfter, TrainingPrepareSettingsData trainingPrepareSettings = null)
        {
            if (deviceSetManager.DeviceSet.SourceDevices.Any())
            {
                ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp));
            }
            else
            {
                // if there are no paired devices, open start scan UI first
                var screen = UIRect.Create<AutoscanScreen>();
                var screenController = screen.GetController<AutoscanScreenController>();
                if (startTrainingAfter)
                {
                    // After scanning, the same settings go back through
                    // CheckAndShowTrainingScreen, which checks device readiness again before it
                    // starts.
                    screenController.StartTrainingAction = () =>
                    {
                        CheckAndShowTrainingScreen(trainingPrepareSettings).AsyncCall();
                    };
                    // Tells autoscan whether it was opened from the tour start or a normal
                    // training start. The ConnectSensor branch covers a plain device check.
                    screenController.CallerActionType = trainingPrepareSettings.Tutorial
                        ? Backend.Device.Autoscan.Model.AutoscanStartFromType.TourStartTraining
                        : Backend.Device.Autoscan.Model.AutoscanStartFromType.StartTraining;
                }
                else
                {
                    screenController.CallerActionType = Backend.Device.Autoscan.Model.AutoscanStartFromType.ConnectSensor;
                }

                ScreensController.Push(screen);
            }
        }

        /// <summary>
        /// The time is stamped before the check so that the polling rate holds whatever the result.
        /// When permission is granted, the warning is hidden. When it is missing, the warning is
        /// shown once, and its button asks for permission again.
        /// </summary>
        private void CheckLocationPermission()
        {
            lastPermissionCheck = Clock.Now;
            var permissionState = platformMethods.CheckBluetoothPermission();
            if (permissionState)
            {
                if (permissionFlashMessage != null)
                {
                    permissionFlashMessage.Hide();
                    permissionFlashMessage = null;
                }
            }
            else
            {
                if (permissionFlashMessage == null)
                {
                    log.Warn("User haven't granted permissions yet");
                    permissionFlashMessage = FlashMessageFactory.CreateActionMessage(
                        I18n.General.Get("locationPermissionNotGrantedFlashMessageText"),
                        I18n.General.Get("okButton"),
                        platformMethods.AskBluetoothPermission,
                        FlashMessageLocation.Bottom);
                    permissionFlashMessage.Type = FlashMessageType.Error;
                    permissionFlashMessage.Show();
                }
            }
        }

        /// <summary>
        /// Does nothing while no online-races controller is assigned. In that case the attempt time
        /// also stays unchanged.
        /// </summary>
        private void RefreshOnlineRaces()
        {
            if (OnlineRacesDashboardViewController != null)
            {
                LastRefreshOnlineRacesAttempt = Clock.Now;
                OnlineRacesDashboardViewController.SynchronizeTimeOrLoad();
            }
        }

        /// <summary>
        /// Bound to the loading screen's close button. It only signals the token. The source stays
        /// set until ReleaseStartCancellationTokenSource runs.
        /// </summary>
        public void CancelStart()
        {
            startCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Disposes the source and clears both fields, which is what allows the next start to pass
        /// the guard in the start flows.
        /// </summary>
        private void ReleaseStartCancellationTokenSource()
        {
            log.Info("Releasing token");
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Returns to the first screen before starting. Tutorial = true makes
        /// CheckAndShowTrainingScreen pick the tutorial prepare controller.
        /// </summary>
        public async Task StartTrainingTutorial()
        {
            // Open tutorial from help menu
            ScreensController.PopToFirst();
            // start ride with preset
            var trainingPrepareSettings = new TrainingPrepareSettingsData
            {
                RouteId = TutorialRouteId,
                Tutorial = true,
            };
            await CheckAndShowTrainingScreen(trainingPrepareSettings);
        }

        /// <summary>
        /// Clears tutorialFinished and starts the tutorial directly. This skips InitTutorial's
        /// check of DashboardTutorialCompleted, so the tutorial runs again even after it was
        /// completed. InitTutorial then finds it active and does nothing.
        /// </summary>
        public void StartDashboardTutorial()
        {
            // Open tutorial from apple tv menu
            tutorialFinished = false;
            View.InitTutorial();
            View.Tutorial.Active = true;
            View.Tutorial.Controller.NextStep();
        }

        /// <summary>
        /// Watch mode uses the current route and skips the device-readiness check. The A/B
        /// analytics event is sent only after the start flow has returned, whatever its outcome.
        /// </summary>
        public async Task StartWatching(EventData eventData = null)
        {
            var trainingPrepareSettings = new TrainingPrepareSettingsData()
            {
                RouteId = currentRouteId,
                EventData = eventData,
                WatchMode = true,
            };
            
            await CheckAndShowTrainingScreen(trainingPrepareSettings);

            // The boolean stored under "AB_ALTERED_BUTTON" chooses which watch-button variant the
            // click is reported under.
            var trackKey = abTestingManager.Store.GetBool("AB_ALTERED_BUTTON") ? "ALTERED_WATCH_BUTTON" : "NOT_ALTERED_WATCH_BUTTON";
            await analyticEventManager.SendAbTestingAnalyticsAsync(trackKey, "button_clicked");
        }

        /// <summary>
        /// Uses only the first challenge on the current route. Accepting it registers the user but
        /// starts no ride. Declining opens ride-mode selection one frame later. Without a
        /// challenge, ride-mode selection opens at once.
        /// </summary>
        public void StartTraining()
        {
            var challenge = challengeManager.GetRouteChallenges(currentRouteId).FirstOrDefault();
            var routeInfo = routeManager.GetRouteInfo(currentRouteId);
            
            if (challenge != null)
            {
                View.ShowChallengeJoinQuestion(challenge,
                    routeManager.GetRouteInfo(currentRouteId),
                    routeManager.GetRouteProgress(routeInfo),
                    userManager.GetUser().UnitSystem,
                    () => { challengeManager.Register(challenge.Id).AsyncCall(); },
                    () => { StartCoroutine(ShowRideModeSelectionScreenInNextFrame()); });
            }
            else
            {
                ShowRideModeSelectionScreen(currentRouteId);
            }
        }
        
        /// <summary>
        /// Yields one frame so that the push happens after the decline callback has returned.
        /// </summary>
        private IEnumerator ShowRideModeSelectionScreenInNextFrame()
        {
            yield return null;
            ShowRideModeSelectionScreen(currentRouteId);
        }

        /// <summary>
        /// The first callback starts a plain ride and the second starts the same route in race
        /// mode.
        /// </summary>
        private void ShowRideModeSelectionScreen(int routeId)
        {
            var screen = UIScreen.CreateScreen<RideModeSelectionScreenBase, RideModeSelectionScreenDesktop, RideModeSelectionScreenMobile, RideModeSelectionScreenDesktop>();
            
            screen.Set(
                () => StartRoute(routeId, false),
                () => StartRoute(routeId, true),
                routeId
            );
            
            ScreensController.Push(screen);
        }

        public void StartJustRide()
        {
            StartRoute(currentRouteId, false);
        }

        /// <summary>
        /// Builds settings for the current route. RaceMode is true only for EventType.Race, and
        /// HasResistanceController is false when there is no bike device set.
        /// </summary>
        public async Task CheckAndShowTrainingScreen(EventData eventData)
        {
            var trainingPrepareSettings = new TrainingPrepareSettingsData
            {
                RouteId = currentRouteId,
                EventData = eventData,
                RaceMode = eventData.Type == EventType.Race,
                HasResistanceController = deviceSetManager.BikeDeviceSet?.ResistanceController != null,
            };

            await CheckAndShowTrainingScreen(trainingPrepareSettings);
        }

        /// <summary>
        /// Main start flow for route, event, tutorial and watch sessions. It checks devices and the
        /// duplicate-start guard, shows the loading screen, prepares settings with the chosen
        /// controller, prepares the AR route, then creates the screen. Every exit path ends the
        /// app-state session, releases the token and hides the loading screen.
        /// </summary>
        public async Task CheckAndShowTrainingScreen(TrainingPrepareSettingsData trainingPrepareSettings)
        {           
            // Passed with the end timestamp to the training screen so that the screen can tell how
            // long the dashboard spent loading.
            var startTimestamp = Clock.Now;
            
            var tutorial = trainingPrepareSettings.Tutorial;
            
            // Analytics go out before any check, so refused or failed starts are counted as
            // requests too.
            trainingAnalyticsManager.SendActivityStartRequestedAsync(trainingPrepareSettings, deviceSetManager.DeviceSet.ReadyForTraining).AsyncCall();

            // The session state begins here, and each early return and failure path below calls
            // EndTrainingSessionState to close it.
            signalRAppStateProvider.StartTrainingSessionState(trainingPrepareSettings);
            
            // Watch mode never needs devices. Any other start without ready devices opens the
            // devices screen and sets it to resume this start afterwards.
            if (!trainingPrepareSettings.WatchMode && !deviceSetManager.DeviceSet.ReadyForTraining)
            {
                ShowDevicesScreen(true, trainingPrepareSettings);
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }
            
            // An existing source means another start is still running, so this call ends the
            // session state and returns.
            if (startCancellationTokenSource != null)
            {
                log.Warn("Tries to run training again");
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }
            
            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;

            var loadingScreenContentType = TrainingLoadingScreenHelper.GetContentTypeForTraining(trainingPrepareSettings);
            // The close button cancels the start through CancelStart.
            ShowLoadingScreen(loadingScreenContentType, CancelStart);
            // Runs a simulated progress toward 0.8 with a time of 20 while preparation runs.
            // EnterTrainingProgressHandler is empty, so this simulated progress is all the loading
            // screen shows.
            SetLoadingScreenProgressValueFake(0.8f, 20f);
            
            TrainingScreenSettings trainingSettings = null;
            try
            {
                TrainingPrepareController trainingPrepareController;
                // WatchMode takes precedence over Tutorial, and either takes precedence over a
                // normal route start.
                if (trainingPrepareSettings.WatchMode)
                {
                    trainingPrepareController = new WatchRouteTrainingPrepareController(BuildConfig, userManager,
                        userSubscriptionManager, routeManager, eventManager, arManager,
                        avatarInfoManager, assetInstanceManager);
                }
                else if (tutorial)
                {
                    trainingPrepareController = new TutorialTrainingPrepareController(BuildConfig, userManager,
                        userSubscriptionManager, routeManager, arManager,
                        avatarInfoManager, assetInstanceManager);
                }
                else
                {
                    trainingPrepareController = new RouteTrainingPrepareController(BuildConfig, userManager,
                        userSubscriptionManager, routeManager, eventManager, liveSegmentManager, arManager,
                        avatarInfoManager, assetInstanceManager);
                }

                trainingSettings =
                    await trainingPrepareController.CheckAndPrepareTrainingSettings(trainingPrepareSettings,
                        EnterTrainingProgressHandler, startCancellationToken);
                // Keeps the prepared route detail, so a later failed refresh for the same route
                // shows no error.
                lastRouteDetail = trainingSettings.Route;
                // Event starts send the session state again after preparation, now with the
                // settings the preparation filled in.
                if (trainingPrepareSettings.EventData != null)
                {
                    signalRAppStateProvider.StartTrainingSessionState(trainingPrepareSettings);
                }
            }
            catch (SubscriptionExpiredException)
            {
                // Tutorial starts skip the limited-access dialog, but the subscription view is
                // refreshed in every case.
                if (!tutorial)
                {
                    View.ShowLimitedAccessDialog();
                }
                CheckAndSetSubscriptionAsync().AsyncCall();
            }
            catch (SubscriptionDeviceNotAllowedException)
            {
                ShowDeviceNotAllowedWarning();
            }
            catch (EnterTrainingOrWatchException e)
            {
                // The failure reason goes to the companion app as well as into a local error
                // message with a duration of 6.
                signalRAppStateProvider.SendFlashMessage(e.Reason.ToString());
                FlashMessageFactory.CreateError(e.LocalizedDescription, FlashMessageLocation.Bottom, 6).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info(trainingPrepareSettings.WatchMode
                    ? "Start spectator canceled"
                    : "Start training canceled or time out");
            }
            catch (Exception e)
            {
                if (trainingPrepareSettings.WatchMode)
                {
                    log.Error(e, "Start spectator failed");
                }
                else
                {
                    log.Error(e, "Start training failed");
                }
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage")).Show();
            }    
            
            // Every catch above leaves trainingSettings null. This block performs their shared
            // cleanup.
            if (trainingSettings == null)
            {
                ReleaseStartCancellationTokenSource();
                signalRAppStateProvider.EndTrainingSessionState();
                HideLoadingScreen();
                return;
            }
            
            try
            {
                // AR route preparation finishes before any screen is created. If it fails, the
                // outer catch below cleans up.
                await trainingSettings.PrepareArRouteFuncAsync();

                var endTimestamp = Clock.Now;

                // Moves the simulated progress to full with a time of 5 while the screen
                // initializes.
                SetLoadingScreenProgressValueFake(1f, 5f);            

                // Declared before the lambda so that the callback can see the screen assigned
                // below and close it on cancel or timeout.
                BaseTrainingScreen trainingScreen = null;
                // The screen controller calls this once preparation ends. The token is released
                // first for every result so that a new start becomes possible. Success fades the
                // loading screen out. Cancel and timeout end the session and close the new screen.
                var prepareFinishedAction = new Action<TrainingPreparedResult>(result =>
                {
                    if (IsDestroyed) return;

                    ReleaseStartCancellationTokenSource();

                    if (result == TrainingPreparedResult.Success)
                    {
                        SetLoadingScreenProgressValueAnimated(1f, 0.5f);
                        HideLoadingScreen(true);
                    }
                    else if (result == TrainingPreparedResult.Cancel)
                    {
                        log.Info("Route training start canceled.");
                        signalRAppStateProvider.EndTrainingSessionState();
                        HideLoadingScreen();
                        // close notification ring
                        if (trainingScreen != null)
                        {
                            trainingScreen.Controller.Close();
                        }
                    }
                    else // timeout
                    {
                        log.Info("Route training or spectator start timed out");
                        signalRAppStateProvider.EndTrainingSessionState();
                        HideLoadingScreen();

                        // close notification ring
                        if (trainingScreen != null)
                        {
                            trainingScreen.Controller.Close();
                        }
                        FlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage")).Show();
                    }
                });
                
                // Watch mode always creates the desktop spectator screen. Other starts create the
                // per-platform training screen.
                if (trainingPrepareSettings.WatchMode) // is spectator mode
                {
                    trainingScreen = CreateAndInitSpectatorScreen(trainingSettings, startCancellationToken, prepareFinishedAction);
                }
                else
                {
                    trainingScreen = CreateAndInitTrainingScreen(trainingSettings, startCancellationToken, prepareFinishedAction);
                }
                trainingScreen.Controller.SetDashboardLoadingTimestamps(startTimestamp, endTimestamp);

                // While a loading screen exists, the training screen goes in at position 1 instead
                // of being pushed. prepareFinishedAction later hides the loading screen on
                // success.
                if (loadingScreen != null)
                {
                    ScreensController.Insert(trainingScreen, 1);
                }
                else
                {
                    ScreensController.Push(trainingScreen);
                }
                
            }
            catch (Exception e)
            {
                if (trainingPrepareSettings.WatchMode)
                {
                    log.Error(e, "Start spectator failed to create and init screen");
                }
                else
                {
                    log.Error(e, "Training start failed to create and init screen ");
                }
                ReleaseStartCancellationTokenSource();
                signalRAppStateProvider.EndTrainingSessionState();
                HideLoadingScreen();
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage")).Show();
            }
        }

        /// <summary>
        /// The navigation is updated after the indicator changes. CanDisplayProductNews also reads
        /// IsProgressIndicatorDisplayed.
        /// </summary>
        public void ShowProgress(UnityEngine.Events.UnityAction cancelAction)
        {
            View.ShowWaitingIndicator(cancelAction);
            View.UpdateNavigation();
        }

        /// <summary>
        /// Counterpart to ShowProgress. It hides the indicator and updates the navigation.
        /// </summary>
        public void HideProgress()
        {
            View.HideWaitingIndicator();
            View.UpdateNavigation();
        }

        public void SetProgressLabel(string label, float value = 0f)
        {
            View.SetProgressLabel(label, value);
        }

        /// <summary>
        /// While a loading screen already exists, this call does nothing and keeps that screen's
        /// content type and close action.
        /// </summary>
        protected virtual void ShowLoadingScreen(TrainingLoadingScreenContentType contentType, Action closeButtonAction)
        {
            if (loadingScreen != null) return;
            loadingScreen = UIScreen.CreateScreen<TrainingLoadingScreenBase, TrainingLoadingScreenDesktop, TrainingLoadingScreenBase, TrainingLoadingScreenDesktop>();
            loadingScreen.SetContentType(contentType);
            loadingScreen.CloseButtonClicked = closeButtonAction;
            ScreensController.Push(loadingScreen);
        }

        /// <summary>
        /// An animated hide that finds an alpha animation already running returns and leaves that
        /// fade to finish. The fade callback checks loadingScreen again because a non-animated hide
        /// may have closed the screen during the 1.5 fade.
        /// </summary>
        protected virtual void HideLoadingScreen(bool animated = false)
        {
            if (loadingScreen == null) return;

            if (animated)
            {
                if (loadingScreen.GetAlphaAnimation() != null)
                {
                    return;
                }

                loadingScreen.SetAlphaAnimated(0f, 1.5f, delegate
                {
                    if (loadingScreen != null)
                    {
                        loadingScreen.Close();
                        loadingScreen = null;
                    }
                });
            }
            else
            {
                loadingScreen.Close();
                loadingScreen = null;
            }
        }

        /// <summary>
        /// Does nothing when no loading screen is shown.
        /// </summary>
        protected void SetLoadingScreenProgressValueAnimated(float value, float time)
        {
            if (loadingScreen == null) return;
            loadingScreen.SetProgressValueAnimated(value, time);
        }

        /// <summary>
        /// Does nothing when no loading screen is shown.
        /// </summary>
        protected void SetLoadingScreenProgressValueFake(float value, float time)
        {
            if (loadingScreen == null) return;
            loadingScreen.SetProgressValueFake(value, time);
        }

        /// <summary>
        /// Opens the profile screen. It has no mobile-specific variant.
        /// </summary>
        public void ShowUserSettings()
        {
            var screen = UIScreen.CreateScreen<ProfileScreenBase, ProfileScreenDesktop, ProfileScreenBase, ProfileScreenDesktop>();
            ScreensController.Push(screen);
        }

        /// <summary>
        /// Opens the registered-devices help page, or shows it through the dashboard's DialogsView.
        /// </summary>
        private void ShowRegisteredDevicesKbPage()
        {
            UIUtils.NavigateUrlOrShowDialog("https://support.example/registered-devices", View.GetComponentInChildren<DialogsView>());
        }

        /// <summary>
        /// The click is always sent to analytics first. Lorvavo gets a warning, platforms without
        /// in-app purchase get the web checkout, and the rest get the first in-app plan. First()
        /// throws if that list is empty.
        /// </summary>
        public void ShowSubscriptionByPlatform()
        {
            analyticEventManager.CreateEventDataCollector("buy_now_clicked").
                SendAsync()
                .AsyncCall();
            
            if (BuildConfig.IsLorvavoApp)
            {
                FlashMessageFactory.CreateWarning("Buy subscription unavailable at the moment").Show();
                return;
            }
            
            if (!userSubscriptionManager.CanPurchaseSubscriptionInApp)
            {
                ShowSubscriptionWebPage();
                return;
            }

            ShowSubscriptionDialog(userSubscriptionManager.InAppSubscriptionPlans.First());
        }

        /// <summary>
        /// The dialog receives only the plan's price string.
        /// </summary>
        private void ShowSubscriptionDialog(SubscriptionPlan subscriptionPlan)
        {
            View.ShowSubscriptionDialog(subscriptionPlan.PriceString);
        }

        /// <summary>
        /// The button is disabled and relabelled while the authenticated checkout URL is fetched.
        /// If that fetch throws, the public checkout URL opens instead. The original label is
        /// restored afterwards.
        /// </summary>
        private async void ShowSubscriptionWebPage()
        {
            var buttonText = View.SubscriptionButton.Text;
            View.SubscriptionButton.enabled = false;
            View.SubscriptionButton.Text = I18n.General.Get("loading");

            try
            {
                UIUtils.OpenUrl(await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.SubscriptionCheckout));
            }
            catch
            {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.SubscriptionCheckout));
            }
            
            View.SubscriptionButton.enabled = true;
            View.SubscriptionButton.Text = buttonText;
        }

        /// <summary>
        /// Returns the dialog so that the caller can handle the entered password.
        /// </summary>
        public RacePasswordDialog ShowEventPasswordDialog()
        {
            return View.ShowRacePasswordDialog();
        }

        /// <summary>
        /// Does nothing unless in-app purchase is possible. The first in-app plan is bought. Store
        /// exceptions are turned into a message by their handler, which also receives the analytics
        /// object. Other errors record a failed purchase. The finally block always sends analytics,
        /// hides progress and refreshes the subscription.
        /// </summary>
        public async Task PurchaseSubscription()
        {
            if (userSubscriptionManager.CanPurchaseSubscriptionInApp)
            {
                try
                {
                    ShowProgress(null);
                    SetProgressLabel(I18n.Dashboard.Get("subscriptionPurchaseProgressLabel"));
                    await userSubscriptionManager
                        .PurchasePlan(userSubscriptionManager.InAppSubscriptionPlans.First());
                    inAppSubscriptionPurchaseAnalytics?.WithSubscriptionPurchased(true);
                }
                catch (InAppStoreException e)
                {
                    FlashMessageFactory.CreateError(e.HandleException(inAppSubscriptionPurchaseAnalytics)).Show();
                }
                catch (Exception)
                {
                    inAppSubscriptionPurchaseAnalytics?.WithSubscriptionPurchased(false);
                    FlashMessageFactory.CreateError(I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage")).Show();
                }
                finally
                {
                    inAppSubscriptionPurchaseAnalytics?.SendAsync();
                    HideProgress();
                    CheckAndSetSubscriptionAsync().AsyncCall();
                }
            }
        }

        /// <summary>
        /// Records the route id in the logging metadata. Detail that fails CheckRouteConsistency is
        /// dropped with an error. Missing detail is passed on as null.
        /// </summary>
        public void SetRoute(RouteInfoData routeInfo)
        {
            loggingManager.SetUserMetadata("routeId", routeInfo.Id.ToString());
            currentRouteId = routeInfo.Id;
            var routeDetail = routeManager.GetRouteDetail(currentRouteId);
            if (routeDetail != null && !routeDetail.CheckRouteConsistency())
            {
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeWrongDataError")).Show();
                routeDetail = null;
            }
            SetRouteDetail(routeDetail);
        }

        /// <summary>
        /// Both the event id and the event type are required. If either is missing, no screen is
        /// pushed.
        /// </summary>
        public void ShowStartList(int? eventId, EventType? eventType)
        {
            if (!eventId.HasValue || !eventType.HasValue)
            {
                return;
            }
            var screen = UIScreen.CreateScreen<StartListScreenBase, StartListScreenDesktop, StartListScreenMobile, StartListScreenDesktop>();
            screen.Controller.Id = eventId.Value;
            screen.Controller.EventType = eventType.Value;
            ScreensController.Push(screen);
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Rebuilds the career display with the current main level and the 1-based level from
        /// GetCareerLevel.
        /// </summary>
        void IHandle<CareerLevelsRefreshedMessage>.Handle(CareerLevelsRefreshedMessage message)
        {
            if (IsDestroyed) return;
            View.SetCareerData(careerManager.GetCurrentMainLevel(), GetCareerLevel());
        }

        /// <summary>
        /// Uses the route from the message, not currentRouteId.
        /// </summary>
        void IHandle<StartNextRideMessage>.Handle(StartNextRideMessage message)
        {
            ShowRideModeSelectionScreen(message.RouteId);
        }
        
        /// <summary>
        /// Uses the user from the message, but reads the coin balance from the manager.
        /// </summary>
        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            if (IsDestroyed) return;
            View.SetUserData(message.User, coinsManager.GetBalance());
        }

        /// <summary>
        /// A message without a current subscription leaves the view unchanged.
        /// </summary>
        void IHandle<UserSubscriptionUpdatedMessage>.Handle(UserSubscriptionUpdatedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            if (message.CurrentUserSubscription != null)
            {
                View.SetSubscription(message.CurrentUserSubscription, TgManager.TgSubscriptionStatus);
            }
        }

        /// <summary>
        /// Only the current route matters. A null detail means the download failed, and the error
        /// is held back if detail for this route is already present. Detail that fails the
        /// consistency check clears the stored detail.
        /// </summary>
        void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            if (IsDestroyed) return;
            if (message.RouteId != currentRouteId)
            {
                return;
            }
            if (message.RouteDetail == null)
            {
                if (lastRouteDetail != null && currentRouteId == lastRouteDetail.Id)
                {
                    return;
                }
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeDownloadFailedError")).Show();
            }
            else
            {
                if (message.RouteDetail.CheckRouteConsistency())
                {
                    SetRouteDetail(message.RouteDetail);
                }
                else
                {
                    FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeWrongDataError")).Show();
                    SetRouteDetail(null);
                }
            }
        }

        /// <summary>
        /// Index 1 is the toggle tab that the SetEventDeepLinkMessage case also selects before it
        /// uses the online races view.
        /// </summary>
        void IHandle<MonitoringSelectOnlineRaceMessage>.Handle(MonitoringSelectOnlineRaceMessage message)
        {
            if (IsDestroyed) return;
            if (View.TrainingTypeToggleBar.SelectedIndex != 1)
            {
                View.TrainingTypeToggleBar.SelectedIndex = 1;
            }
            OnlineRacesDashboardViewController.SelectedEventChanged(message.onlinerace);
        }

        /// <summary>
        /// Rechecks every CanDisplayProductNews condition, so a new message may wait until the
        /// dashboard is free.
        /// </summary>
        void IHandle<BrazeInAppMessageReceivedMessage>.Handle(BrazeInAppMessageReceivedMessage message)
        {
            CheckNewInAppMessage();
        }

        /// <summary>
        /// ItemId is an event id for races and group rides and a route id for training and time
        /// trials. Time trials start the route in race mode. Actions not listed here are ignored.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppStartTrainingSessionAction>>.Handle(CompAppActionMessage<CompAppStartTrainingSessionAction> message)
        {
            if (message?.Data == null)
            {
                return;
            }
            
            switch (message.Action)
            {
                case CompAppIncomingActionType.StartRace:
                    StartEvent(message.Data.ItemId, EventType.Race, message.Data.Password);
                    break;
                case CompAppIncomingActionType.StartGroupRide:
                    StartEvent(message.Data.ItemId, EventType.GroupRide, message.Data.Password);
                    break;
                case CompAppIncomingActionType.StartTraining:
                    StartRoute(message.Data.ItemId, false);
                    break;
                case CompAppIncomingActionType.StartTimeTrial:
                    StartRoute(message.Data.ItemId, true);
                    break;
            }
        }

        /// <summary>
        /// Only StartWorkout actions are acted on. The workout runs on the route id from the
        /// message.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>.Handle(CompAppActionMessage<CompAppStartWorkoutAction> message)
        {
            if (message?.Data == null)
            {
                return;
            }

            if (message.Action == CompAppIncomingActionType.StartWorkout)
            {
                StartWorkout(message.Data.ItemId, message.Data.RouteId);
            }
        }
        
        /// <summary>
        /// Both the session id and the activity id must be non-empty. The upload runs without being
        /// awaited.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppSnapshotUploadData>>.Handle(CompAppActionMessage<CompAppSnapshotUploadData> message)
        {
            if (message?.Data == null)
            {
                return;
            }
            

            if (string.IsNullOrEmpty(message.Data.SessionId) || string.IsNullOrEmpty(message.Data.ActivityId))
            {
                return;
            }
            
            if (message.Action == CompAppIncomingActionType.SnapshotUpload)
            {
                sessionSnapshotManager.UploadSnapshots(message.Data.ActivityId, message.Data.SessionId, message.Data.Snapshots).AsyncCall();
            }
        }

        /// <summary>
        /// Passes the connection action to the view's status indicator.
        /// </summary>
        void IHandle<CompAppConnectionMessage>.Handle(CompAppConnectionMessage message)
        {
            View.SetCompanionAppConnectionStatus(message.Action);
        }

        /// <summary>
        /// Case order matters. The time-trial and just-ride guards come before the unguarded
        /// StartRouteDeepLinkMessage case, which catches every other mode and shows ride-mode
        /// selection. Message types not listed are ignored.
        /// </summary>
        void IHandle<BaseSydenorDeepLinkMessage>.Handle(BaseSydenorDeepLinkMessage message)
        {
            switch (message)
            {
                case BuySubscriptionDeepLinkMessage buySubscriptionDeepLinkMessage:
                    ShowSubscriptionByPlatform();
                    break;
                case StartRouteDeepLinkMessage startRouteDeepLinkMessage when startRouteDeepLinkMessage.Mode == RideMode.TimeTrial:
                    StartRoute(startRouteDeepLinkMessage.RouteId, true);
                    break;
                case StartRouteDeepLinkMessage startRouteDeepLinkMessage when startRouteDeepLinkMessage.Mode == RideMode.JustRide:
                    StartRoute(startRouteDeepLinkMessage.RouteId, false);
                    break;
                case StartRouteDeepLinkMessage startRouteDeepLinkMessage:
                    ShowRideModeSelectionScreen(startRouteDeepLinkMessage.RouteId);
                    break;
                case StartWorkoutDeepLinkMessage startWorkoutDeepLinkMessage:
                    StartWorkout(startWorkoutDeepLinkMessage.WorkoutId, startWorkoutDeepLinkMessage.RouteId);
                    break;
                case SetRouteCategoryDeepLinkMessage setRouteCategoryDeepLinkMessage:
                    routeManager.SaveLastSelectedCategoryId(setRouteCategoryDeepLinkMessage.CategoryId);
                    ShowChangeRoute();
                    break;
                case SetEventDeepLinkMessage setEventDeepLinkMessage:
                    View.TrainingTypeToggleBar.SelectedIndex = 1;
                    View.GetOnlineRacesDashboardView().Controller.SelectRegisterLaunch(setEventDeepLinkMessage.EventId);
                    break;
                case ExtendTrialDeepLinkMessage extendTrialDeepLinkMessage:
                    ExtendTrial(extendTrialDeepLinkMessage.CampaignId);
                    break;
                case ShowTrainingPlanDeepLinkMessage trainingPlanDeepLinkMessage:
                    ShowTrainingPlanDetail(trainingPlanDeepLinkMessage.TrainingPlanId);
                    break;
            }
        }
        
        /// <summary>
        /// Ids of 0 or below are ignored. When the route info is missing, the detail is fetched
        /// from cache or the network, and SetRoute runs in the callback.
        /// </summary>
        public void Handle(RouteSelectedMessage message)
        {
            if (message.RouteId > 0)
            {
                if (message.RouteInfo == null)
                {
                    //fetch route data
                    routeManager.GetRouteDetailCachedOrFresh(message.RouteId, detail => SetRoute(detail.RouteInfo));
                }
                else
                {
                    SetRoute(message.RouteInfo);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Stores the detail and starts an AR file download for it, which cannot be cancelled. Null
        /// only clears the stored detail.
        /// </summary>
        private void SetRouteDetail(RouteDetailData routeDetail)
        {
            lastRouteDetail = routeDetail;
            if (routeDetail != null)
            {
                arManager.GetARFileAsync(routeDetail.RouteInfo, CancellationToken.None).AsyncCall();
            }
        }

        /// <summary>
        /// Turns the zero-based level index into a 1-based level and leaves -1 unchanged. For
        /// example, index 0 gives level 1 and index 4 gives level 5.
        /// </summary>
        private int GetCareerLevel()
        {
            careerManager.GetCurrentLevel(out var levelIndex);
            return levelIndex == -1 ? -1 : levelIndex + 1;
        }

        /// <summary>
        /// Preparation progress is ignored. The loading screen shows only the simulated progress.
        /// </summary>
        private void EnterTrainingProgressHandler(TrainingPrepareProgressState state, float value)
        {
        }

        /// <summary>
        /// If Initialize throws, the screen is closed through its controller. If that also throws,
        /// the screen is closed directly. The original exception is then rethrown to the caller's
        /// catch. If Create itself throws, there is nothing to close.
        /// </summary>
        private static SpectatorScreenDesktop CreateAndInitSpectatorScreen(TrainingScreenSettings settings, CancellationToken ct, Action<TrainingPreparedResult> prepareFinished)
        {
            SpectatorScreenDesktop rideScreen = null;
            try
            {
                rideScreen = UIRect.Create<SpectatorScreenDesktop>();
                rideScreen.Controller.Initialize(settings, ct, prepareFinished);
                return rideScreen;
            }
            catch (Exception)
            {
                try
                {
                    if (rideScreen != null)
                    {
                        rideScreen.Controller.Close();
                    }
                }
                catch
                {
                    if (rideScreen != null)
                    {
                        rideScreen.Close();
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Same cleanup and rethrow as the spectator variant, using the per-platform training
        /// screen.
        /// </summary>
        private static TrainingScreenBase CreateAndInitTrainingScreen(TrainingScreenSettings settings, CancellationToken ct, Action<TrainingPreparedResult> prepareFinished)
        {
            TrainingScreenBase rideScreen = null;
            try
            {
                rideScreen = UIScreen.CreateScreen<TrainingScreenBase, TrainingScreenDesktop, TrainingScreenMobile, TrainingScreenAppleTv>();
                rideScreen.Controller.Initialize(settings, ct, prepareFinished);
                return rideScreen;
            }
            catch (Exception)
            {
                try
                {
                    if (rideScreen != null)
                    {
                        rideScreen.Controller.Close();
                    }
                }
                catch
                {
                    if (rideScreen != null)
                    {
                        rideScreen.Close();
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// The trial-challenge manager gets the session id of the settings built for this task.
        /// Workout tasks go back to the first screen and use the workout flow. Other tasks use the
        /// general flow.
        /// </summary>
        public void StartTrialChallenge(TrialChallengeTaskItem task)
        {
            log.Info("Trying to start trial challenge: " + task.Id);

            var settings = TrainingPrepareSettingsData.CreateTrialChallengeTask(task);
            trialChallengeManager.StartTrialChallengeTask(task, settings.SessionId);
            
            if (task.TaskType == TrialChallengeTaskType.DoWorkout)
            {
                ScreensController.PopToFirst();
                CheckAndShowWorkoutTrainingScreen(settings).AsyncCall();
            }
            else
            {
                CheckAndShowTrainingScreen(settings).AsyncCall();
            }
        }

        /// <summary>
        /// RaceMode is true for group rides as well as races. No RouteId is set, so the event data
        /// determines the route.
        /// </summary>
        private void StartEvent(int eventId, EventType type, string password)
        {
            var settings = new TrainingPrepareSettingsData
            {
                EventData = new EventData
                {
                    Id = eventId,
                    Type = type,
                },
                RaceMode = true,
                HasResistanceController = deviceSetManager.BikeDeviceSet?.ResistanceController != null,
                Password = password
            };
            
            CheckAndShowTrainingScreen(settings);    
        }
        
        /// <summary>
        /// Uses the instant ride's own route rather than currentRouteId.
        /// </summary>
        public void StartInstantGroup(InstantRideInfoData instantInfoData)
        {
            var settings = new TrainingPrepareSettingsData
            {
                InstantRideInfo = instantInfoData,
                RouteId = instantInfoData.RouteId,
                HasResistanceController = deviceSetManager.BikeDeviceSet?.ResistanceController != null,
            };
            
            CheckAndShowTrainingScreen(settings);
        }
        
        /// <summary>
        /// isRaceMode is true for time-trial requests and race-mode selection, and false for
        /// just-ride requests.
        /// </summary>
        private void StartRoute(int routeId, bool isRaceMode)
        {
            var settings = new TrainingPrepareSettingsData()
            {
                RouteId = routeId,
                RaceMode = isRaceMode,
                HasResistanceController = deviceSetManager.BikeDeviceSet?.ResistanceController != null,
            };
            
            CheckAndShowTrainingScreen(settings).AsyncCall();
        }

        /// <summary>
        /// Returns to the first screen before the workout start flow runs.
        /// </summary>
        private void StartWorkout(int workoutId, int routeId)
        {
            ScreensController.PopToFirst();
            var settings = new TrainingPrepareSettingsData()
            {
                WorkoutId = workoutId,
                RouteId = routeId,
            };
            CheckAndShowWorkoutTrainingScreen(settings).AsyncCall();
        }

        /// <summary>
        /// Workout start flow. Unlike the route flow, missing devices open the devices screen
        /// without resuming this start, and the workout screen is pushed only after preparation
        /// reports success.
        /// </summary>
        private async Task CheckAndShowWorkoutTrainingScreen(TrainingPrepareSettingsData trainingPrepareSettings)
        {
            var startTimestamp = Clock.Now;
            
            signalRAppStateProvider.StartTrainingSessionState(trainingPrepareSettings);
            
            if (!deviceSetManager.DeviceSet.ReadyForTraining)
            {
                ShowDevicesScreen(false);
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }
            
            // A start already in progress makes this call return at once.
            if (startCancellationTokenSource != null)
            {
                log.Warn("Tries to run workout training again");
                return;
            }
            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;
            
            var loadingScreenContentType = TrainingLoadingScreenHelper.GetContentTypeForTraining(trainingPrepareSettings);
            ShowLoadingScreen(loadingScreenContentType, CancelStart);
            SetLoadingScreenProgressValueFake(0.8f, 20f);
            
            TrainingScreenSettings trainingSettings = null;
            try
            {
                var trainingPrepareController = new WorkoutTrainingPrepareController(BuildConfig, userManager,
                    userSubscriptionManager, routeManager, workoutManager, arManager,
                    avatarInfoManager, assetInstanceManager);
                trainingSettings = await trainingPrepareController.CheckAndPrepareTrainingSettings(trainingPrepareSettings, EnterTrainingProgressHandler, startCancellationToken);
            }
            catch (SubscriptionExpiredException)
            {
                View.ShowLimitedAccessDialog();
            }
            catch (SubscriptionDeviceNotAllowedException)
            {
                ShowDeviceNotAllowedWarning();
            }
            catch (EnterTrainingOrWatchException e)
            {
                FlashMessageFactory.CreateError(e.LocalizedDescription, FlashMessageLocation.Bottom, 6).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info("Workout training start canceled or timed out");
            }
            catch (Exception e)
            {
                log.Error(e, "Training start failed");
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage"), FlashMessageLocation.Bottom, 6).Show();
            }

            if (trainingSettings == null)
            {
                ReleaseStartCancellationTokenSource();
                signalRAppStateProvider.EndTrainingSessionState();
                HideLoadingScreen();
                return;
            }

            WorkoutTrainingScreenBase workoutTrainingScreen = null;
            try
            {
                await trainingSettings.PrepareArRouteFuncAsync();

                var endTimestamp = Clock.Now;

                SetLoadingScreenProgressValueFake(1f, 5f);
                
                workoutTrainingScreen = UIScreen.CreateScreen<WorkoutTrainingScreenBase, WorkoutTrainingScreenDesktop, WorkoutTrainingScreenMobile, WorkoutTrainingScreenDesktop>();
                // Releases the token for every result. On success the loading screen closes and
                // then the screen is pushed. Cancel and timeout close the unpushed screen.
                workoutTrainingScreen.Controller.Initialize(trainingSettings, startCancellationToken, result =>
                {
                    if (IsDestroyed) return;

                    ReleaseStartCancellationTokenSource();

                    if (result == TrainingPreparedResult.Success)
                    {
                        HideLoadingScreen();
                        ScreensController.Push(workoutTrainingScreen);
                    }
                    else if (result == TrainingPreparedResult.Cancel)
                    {
                        log.Info("Workout training start canceled");
                        signalRAppStateProvider.EndTrainingSessionState();
                        HideLoadingScreen();
                        // close notification ring
                        if (workoutTrainingScreen != null)
                        {
                            workoutTrainingScreen.Controller.Close();
                        }
                    }
                    else // timeout
                    {
                        log.Info("Workout training start timed out");
                        signalRAppStateProvider.EndTrainingSessionState();
                        HideLoadingScreen();

                        // close notification ring
                        if (workoutTrainingScreen != null)
                        {
                            workoutTrainingScreen.Controller.Close();
                        }
                        
                        FlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage"), FlashMessageLocation.Bottom, 6).Show();
                    }
                });
                workoutTrainingScreen.Controller.SetDashboardLoadingTimestamps(startTimestamp, endTimestamp);
            }
            catch (Exception e)
            {
                log.Error(e, "Training start failed to create and init screen");
                ReleaseStartCancellationTokenSource();
                signalRAppStateProvider.EndTrainingSessionState();
                HideLoadingScreen();
                if (workoutTrainingScreen != null)
                {
                    workoutTrainingScreen.Controller.Close();
                }
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage"), FlashMessageLocation.Bottom, 6).Show();
            }
        }
        
        /// <summary>
        /// Called only from Start, so the bonus dialog is offered at most once per dashboard
        /// instance.
        /// </summary>
        private void CheckReturningUserBonusAvailable()
        {
            if (userSubscriptionManager.IsReturningUserBonusAvailable())
            {
                View.ShowReturningUserBonusDialog(userManager.GetUser().Username);
            }
        }
        
        /// <summary>
        /// Called from Start, OnAppear, TutorialCompleted and the Braze message handler. If
        /// GetMessage returns null, ShowInAppMessageDialog shows nothing.
        /// </summary>
        private void CheckNewInAppMessage()
        {
            if (CanDisplayProductNews)
            {
                ShowInAppMessageDialog(brazeController.GetMessage());
            }
        }

        /// <summary>
        /// When the fetch fails, the subscription saved in the manager is shown instead. If none is
        /// saved, the view keeps whatever it showed before.
        /// </summary>
        private async Task CheckAndSetSubscriptionAsync()
        {
            try            
            {
                var subscription = await userSubscriptionManager.GetUserSubscriptionAsync(false);
                View.SetSubscription(subscription, TgManager.TgSubscriptionStatus);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to get subscription info from manager");
                // in case fetching the subscription fails, use saved data
                if (userSubscriptionManager.UserSubscription != null)
                {
                    View.SetSubscription(userSubscriptionManager.UserSubscription, TgManager.TgSubscriptionStatus);
                }
            }
        }

        /// <summary>
        /// Progress is shown for the whole request, and the view's dialog receives the result
        /// whatever it is.
        /// </summary>
        private async void ExtendTrial(string campaignId)
        {
            ShowProgress(null);
            SetProgressLabel(I18n.Dashboard.Get("loadingProgressLabel"));
            var result = await userSubscriptionManager.ExtendTrial(campaignId);
            HideProgress();
            View.ShowExtendedTrialDialog(result);
        }

        /// <summary>
        /// With an external browser available, the warning links to the registered-devices page and
        /// uses duration 0. Otherwise it has no link and a duration of 6.
        /// </summary>
        private void ShowDeviceNotAllowedWarning()
        {
            Action onLinkClickRegistered = null;
            var duration = 6f;

            if (AppConfig.CanUseExternalBrowser)
            {
                onLinkClickRegistered = ShowRegisteredDevicesKbPage;
                duration = 0;
            }
            
            FlashMessageFactory
                .CreateDeviceNotAllowedWarning(onLinkClickRegistered, duration)
                .Show();
        }

        /// <summary>
        /// The workout selection screen is pushed first, and only then is its controller asked to
        /// show the training plan.
        /// </summary>
        private void ShowTrainingPlanDetail(int trainingPlanId)
        {
            var screen = UIScreen.CreateScreen<Sydenor.UI.Workout.SelectWorkout.SelectWorkoutScreenBase, Sydenor.UI.Workout.SelectWorkout.SelectWorkoutScreenDesktop, Sydenor.UI.Workout.SelectWorkout.SelectWorkoutScreenMobile, Sydenor.UI.Workout.SelectWorkout.SelectWorkoutScreenDesktop>();
            ScreensController.Push(screen);

            screen.GetController<Sydenor.UI.Workout.SelectWorkout.SelectWorkoutScreenController>()
                .ShowTrainingPlanDetail(trainingPlanId);
        }

        #endregion

        /// <summary>
        /// Uses the amount carried by the message rather than asking coinsManager for the balance.
        /// </summary>
        public void Handle(CoinsUpdatedMessage message)
        {
            View.SetUserData(userManager.GetUser(), message.NewAmount);
        }
    }
}
