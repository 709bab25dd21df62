/*
 * Runs the ride screen for route-based trainings: free rides, tutorials, time trials, online
 * races, group rides and instant group rides. Initialize and InitTraining choose the training kind
 * and the network controller from the settings, and add splits, virtual partners, a virtual leader
 * and instruction views around that training. Every frame, Update polls server time sync, latency,
 * finish confirmation, the start countdown, the network, the rider list and the magnet view, then
 * advances the training, and then the warm-up, cool-down and video control unless the training
 * step closed the screen. Warm-up and cool-down are separate trainings that run before and after
 * the main one with the same session id. Closing finishes every training, sends analytics, ends
 * the network connection and either uploads the activity or opens its detail screen. Companion-app
 * messages reach the same pause, resume, lap, stop and position methods that the on-screen
 * controls use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.ABTesting;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Logging;
using Sydenor.UI.Braze;
using Sydenor.UI.Braze.Data.CustomEvent;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Recombee;
using Sydenor.Backend.Recombee.Models;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Monitoring;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Activity;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Training.TestRiders;
using Sydenor.UI.Video;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using UIScreen = PeldaRia.UI.UIScreen;
using UnityEngine;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Activity;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Device;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.TestRiders;
using Sydenor.Backend.Training.Instructions;
using Sydenor.UI.Training.LiveSegment;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Besides the route-training behaviour it inherits, this controller takes companion-app
    /// actions, position changes and connection changes through its three IHandle implementations.
    /// </summary>
    public class TrainingScreenController :
        BaseRouteTrainingScreenController,
        IRouteActivityAnalyticsData,
        IHandle<CompAppActionMessage>,
        IHandle<CompAppConnectionMessage>,
        IHandle<CompAppActionMessage<CompAppChangePositionData>>
    {
        /// <summary>
        /// Start value of the local countdown, and in event mode the number of seconds before the
        /// start at which the event countdown dialog gives way to the countdown overlay. It is also
        /// passed to ShowCountDown as the total countdown length.
        /// </summary>
        private const int CountDownTimeSeconds = 7;

        /// <summary>
        /// Compared against networkController.ClientLatency once per second in CheckNetworkLatency;
        /// only samples strictly above this value count toward a warning.
        /// </summary>
        private const int MaxClientLatency = 600; // Milliseconds

        /// <summary>
        /// The counter must exceed this value before a warning shows, so the latency warning
        /// appears on the 11th consecutive high-latency check (about 11 seconds) and the count then
        /// starts again from zero.
        /// </summary>
        private const int LatencyWarningDisplayInterval = 10;

        /// <summary>
        /// UpdateOnlineRaceTimeSync restarts server time synchronization once the current sync
        /// expires in less than this span, as long as the event is still more than 60 seconds away.
        /// </summary>
        private static readonly TimeSpan SyncTimeRefreshTrigger = TimeSpan.FromMinutes(10);

        /// <summary>
        /// UTC ticks of the last latency check. It starts at 0, so the first check after the
        /// network controller exists runs at once.
        /// </summary>
        private long lastLatencyCheckTimestamp;

        /// <summary>
        /// Number of consecutive high-latency samples. Any sample at or below MaxClientLatency
        /// resets it, so only an unbroken run of high samples leads to a warning.
        /// </summary>
        private int latencyOverMaximumCounter;

        /// <summary>
        /// Shared list passed to the detail magnet view when no leader filtering applies, so no new
        /// list is allocated on every frame.
        /// </summary>
        private static readonly List<IRouteRider> emptyRouteRidersList = new List<IRouteRider>();

        private DeviceSetManager deviceSetManager;
        private IRecombeeManager recombeeManager;
        private RouteManager routeManager;
        private ABTestingManager abTestingManager;
        private InstantRideManager instantRideManager;
        private BrazeController brazeController;
        private ITrainingNetworkMonitoring trainingNetworkMonitoring;
        private IAvatarInfoManager avatarInfoManager;
        private IAssetInstanceManager assetInstanceManager;
        private IUserAvatarManager userAvatarManager;
        private ITrainingAnalyticsManager trainingAnalyticsManager;
        private IActivityManager activityManager;

        /// <summary>
        /// The base screen cast with "as"; it is null if the screen is not a TrainingScreenBase,
        /// and almost every UI call below depends on it.
        /// </summary>
        private TrainingScreenBase Screen => screen as TrainingScreenBase;

        private bool resumeTrainingOnForeground;

        /// <summary>
        /// Cast of the base training field; it is null if the created training is not a
        /// RouteTraining.
        /// </summary>
        public RouteTraining Training => training as RouteTraining;

        private EventData OnlineRace => settings.EventData;

        private GroupRideData GroupRide => settings.GroupRide;

        private InstantRideDetail InstantGroupRide => settings.InstantGroupRide;

        /// <summary>
        /// Non-null only for group-ride and instant group-ride trainings; the magnet view and the
        /// leader handling rely on this check.
        /// </summary>
        private GroupRideTraining GroupRideTraining => training as GroupRideTraining;

        private SplitsChecker splitsChecker;

        private List<RouteDetailSplitData> splits;

        private WarmupTraining warmUp;

        private CooldownTraining coolDown;

        /// <summary>
        /// DateTime.MinValue means no pin drag is pending. A drag stores the current time here, and
        /// UpdateVideoPlayerControl turns video updates back on 0.5 s after the last drag.
        /// </summary>
        private DateTime lastDistanceChanged = DateTime.MinValue;

        /// <summary>
        /// Fastest lap by MovingTime so far in a multi-lap race. It feeds the lap popup and the
        /// multi-lap result on the activity detail screen.
        /// </summary>
        private Lap multiLapBestLap;

        /// <summary>
        /// Set by RideNext so that CreateActivityAndShowDetailScreen uploads the activity directly
        /// and does not push the detail screen.
        /// </summary>
        private bool skipActivityDetailScreen;

        /// <summary>
        /// Dirty flag set by the rider added and removed events. UpdateRidersListIfNeeded uses it
        /// to rebuild the list at most once per frame, however many riders changed.
        /// </summary>
        private bool needsUpdateRidersList;

        private UnitSystem unitSystem;

        private RouteGhostRidersController GhostRidersController => ghostRidersController as RouteGhostRidersController;

        /// <summary>
        /// Online race data wins over group ride data; the value is null when neither is set, so
        /// callers such as SecondsToStart must only run in event modes.
        /// </summary>
        private EventData EventData => OnlineRace ?? GroupRide;

        private bool JustRide => settings.IsJustRide();

        public bool TrainingRunning => Training.IsRunning;

        public bool IsRaceMode => settings.IsRaceMode();

        private bool IsRaceOrTimeTrialMode => settings.IsRaceOrTimeTrialMode();

        private bool IsPauseAllowed => settings.IsPauseAllowed();

        private bool IsAutoPauseAllowed => settings.IsAutoPauseAllowed();

        public bool OnlineRaceMode => settings.ActivityTrainingType == ActivityTrainingType.Race;

        public bool GroupRideMode => settings.ActivityTrainingType == ActivityTrainingType.GroupRide;

        public bool InstantGroupRideMode => settings.ActivityTrainingType == ActivityTrainingType.InstantRide;

        private bool TimeTrailMode => settings.ActivityTrainingType == ActivityTrainingType.RouteTimeTrial;

        public bool TutorialMode => settings.TutorialMode;

        private bool WarmUpEnabled => settings.IsWarmUpEnabled();

        private bool CoolDownEnabled => settings.IsCooldownEnabled();

        public bool InWarmup => warmUp != null;

        public bool InCooldown => coolDown != null;

        /// <summary>
        /// Ride Next needs both permission from the training settings and the user's own opt-in.
        /// </summary>
        private bool IsRideNextEnabled => settings.IsRideNextAllowed() && userSettings.RideNextEnabled;

        private bool IsPinDragAllowed => settings.IsPinDragAllowed();

        private bool IsRealityLevelChangeAllowed => settings.IsRealityLevelChangeAllowed();

        private bool IsCountdownEnabled => settings.IsCountdownEnabled();

        protected override bool ShouldHideChangeViewModeButton => base.ShouldHideChangeViewModeButton || TutorialMode;

        protected override bool AllowsTrainingAutoStart => JustRide;

        public (double estimatedFtp, double careerFtp, double careerIntensityFactor) CareerInfoDebugValues =>
            (Training.MainRider.EstimatedFtp, Training.MainRider.CareerFtp, Training.MainRider.CareerIntensityFactor);

        public bool DraftingEnabled => settings.IsDraftingEnabled();

        /// <summary>
        /// True for every instant group ride. For a regular group ride it is true only in Magnet
        /// mode, when the main rider is not the leader and the training is a GroupRideTraining, so
        /// the leader never sees the magnet view.
        /// </summary>
        private bool UseMagnetMode =>
            InstantGroupRideMode ||
            (GroupRide?.Mode == Sydenor.Backend.Event.GroupRideMode.Magnet &&
            !GroupRide.LeaderId.Equals(Training?.MainRider?.UserId) &&
            GroupRideTraining != null);

        public TrainingAltitudeChartController AltitudeChartController { get; set; }

        public DetailAltitudeChartController DetailAltitudeChartController { get; set; }
        public CurrentValuesViewController CurrentValuesViewController { get; set; }

        public NearbyRidersController NearbyRidersController { get; set; }

        public StatisticsController StatisticsController { get; set; }

        public SplitResultsViewController SplitsController { get; set; }
        
        public float UIScale => userManager.GetLocalSettings().UIScale;

        /// <summary>
        /// Seconds until the scheduled start by server time, positive before the start and negative
        /// after it. For example, a start at 12:00:30 with server time 12:00:00 gives 30. Instant
        /// group rides take their start from the instant ride info and convert it to UTC first.
        /// </summary>
        private double SecondsToStart =>
            !InstantGroupRideMode ? (EventData.StartTimeUtc - eventManager.ServerTimeUtc).TotalSeconds :
            (InstantGroupRide.Info.StartTime.ToUniversalTime() - eventManager.ServerTimeUtc).TotalSeconds;

        protected override bool AllowsCareerPointsUpdate => true;

        /// <summary>
        /// float.MinValue is the sentinel for "no countdown started". InitRaceCountdown replaces it
        /// with 7, and UpdateWarmup treats any other value as the signal to end the warm-up.
        /// </summary>
        private float countDown = float.MinValue;

        public Guid TrainingSessionId { get; private set; }

        /// <summary>
        /// Called by SplitsChecker.SplitPassed when the main rider crosses a split. It updates the
        /// splits panel, records the split time on the training and, in an online race, sends it to
        /// the race server; for multi-lap races it also shows the lap popup. Event trainings use
        /// event time, so split times count from the event start.
        /// </summary>
        private void OnRiderPassSplit(int splitIndex)
        {
            // Only online races and time trials create a splits checker, so for other modes
            // passing a split does nothing here.
            if (splitsChecker == null)
            {
                return;
            }

            var split = splitsChecker.GetSplit(splitIndex);
            var results = splitsChecker.GetSplitResults(splitIndex);
            var trainingTime = GetTrainingTime();
            log.Info($"Rider passed split, index: {splitIndex}, time: {trainingTime}, results: {results != null}");

            if (SplitsController != null)
            {
                SplitsController.UpdateSplit(split, results, Training.MainRider, trainingTime, true, OnlineRaceMode);
            }

            Training.SetSplitResult(split.Distance, trainingTime);

            // if the splitIndex is passed, there is no point spawning astral riders
            if (networkController is NetworkControllerRaceRide nc && splitIndex != -1)
            {
                nc.SetSplitResult(splitIndex, Training.MainRider.UserId, TimeSpan.FromSeconds(trainingTime));
            }

            // Lap finish indices are zero-based. With 3 laps, LapFinishIndex 1 shows lap 2 of 3
            // and moves the indicator to lap 3, while LapFinishIndex 2 is the race end and hides
            // the indicator.
            if (IsMultiLap && split.IsLapFinish)
            {
                var lapCount = OnlineRace.Laps;
                var isRaceEnd = split.LapFinishIndex + 1 == lapCount;

                var lap = CreateLap();
                if (lap != null)
                {
                    // The new lap replaces the best one only when it is strictly faster by moving
                    // time; on a tie the earlier lap stays best.
                    if (multiLapBestLap != null && multiLapBestLap.MovingTime > lap.MovingTime)
                    {
                        multiLapBestLap = lap;
                    }

                    Screen.ShowLap(lap, multiLapBestLap, split.LapFinishIndex + 1, lapCount);
                }

                if (isRaceEnd)
                {
                    Screen.TrainingTimeView.ShowLapIndicator(false);
                }
                else
                {
                    Screen.TrainingTimeView.SetLapIndicator(split.LapFinishIndex + 2, lapCount);
                }

                // The first completed lap becomes the best only after it has been shown, so the
                // first popup has no best lap to compare against.
                if (multiLapBestLap == null)
                {
                    multiLapBestLap = lap;
                }
            }
        }

        /// <summary>
        /// Resolves the services this controller uses from the IoC container once, before
        /// Initialize or Start use them. The Braze controller is looked up in the scene and may be
        /// absent, which is why later calls on it use ?..
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("training");

            deviceSetManager = IoC.Get<DeviceSetManager>();
            routeManager = IoC.Get<RouteManager>();
            instantRideManager = IoC.Get<InstantRideManager>();
            recombeeManager = IoC.Get<IRecombeeManager>();
            onboardingManger = IoC.Get<IOnboardingManger>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            brazeController = FindObjectOfType<BrazeController>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            abTestingManager = IoC.Get<ABTestingManager>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
            trainingAnalyticsManager = IoC.Get<ITrainingAnalyticsManager>();
            bte = IoC.Get<ISessionSnapshotManager>();
            activityManager = IoC.Get<IActivityManager>();
        }

        private UserAvatarSetup currentUserAvatarSetup;
        private IOnboardingManger onboardingManger;

        /// <summary>
        /// Records the start time that GetPowerAvailableRatio measures against, and resets the
        /// snapshot counter so snapshot file names restart at 001 on each screen.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            startTime = Time.time;
            snapshotCounter = 0;

            // The detail altitude chart receives the AR 360 flag only when an AR controller
            // exists.
            DetailAltitudeChartController.SetData(RouteData, unitSystem,
                arController != null && arController.AR360Version, false);

            AltitudeChartController.SetData(RouteData, unitSystem, false, IsRaceOrTimeTrialMode);

            // Strava segments are drawn on the chart only when a live segments controller was
            // created, which needs non-empty segments in the settings.
            if (liveSegmentsController != null && liveSegmentsController.Segments != null)
            {
                AltitudeChartController.SetStravaLiveSegments(liveSegmentsController.Segments);
            }

            if (DraftingEnabled)
            {
                Screen.DraftingIndicatorView.SetDraftingPositions(1, 15, 3);
            }
        }

        /// <summary>
        /// Runs once the training is prepared and decides how the ride begins. In event and instant
        /// group-ride modes, a start time that has already passed starts the training at once;
        /// otherwise the rider warms up until then. For example, an event 10 s away enters warm-up,
        /// and the countdown later ends it.
        /// </summary>
        protected override void OnPrepared()
        {
            base.OnPrepared();

            // The continue-or-restart choice is offered only for a non-tutorial free ride on a
            // route that is recorded as in progress.
            if (JustRide && !TutorialMode && routeManager.GetRouteCompletion(routeManager.GetRouteInfo(Training.RouteId)) == RouteCompletion.InProgress)
            {
                Screen.ShowContinueOrRestartDialog();
            }

            if (EventMode)
            {
                var eventTimeout = EventData.StartTimeUtc - eventManager.ServerTimeUtc;
                if (eventTimeout.TotalMilliseconds <= 0)
                {
                    StartTraining();
                }
                else
                {
                    StartWarmUp();
                }

                // Event modes return here, so the continue-or-restart dialog update below runs
                // only for the other modes.
                return;
            }
            else if (InstantGroupRideMode)
            {
                var eventTimeout = InstantGroupRide.Info.StartTime.ToUniversalTime() - eventManager.ServerTimeUtc;
                if (eventTimeout.TotalMilliseconds <= 0)
                {
                    StartTraining();
                }
                else
                {
                    StartWarmUp();
                }

                return;
            }
            else if (WarmUpEnabled)
            {
                StartWarmUp();
            }

            // The dialog state follows whether the rider is already moving; OnMovingChanged keeps
            // it updated after this point for free rides.
            Screen.CheckAndUpdateContinueOrRestartDialog(movingChecker.IsActive);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void ShowDeviceScreen()
        {
            ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp, false));
        }

        /// <summary>
        /// Assigns the session id before base.Initialize, so anything the base initialization runs
        /// can use it. The later steps depend on each other's order: InitSplits must run before
        /// SetMultiplayer because the race network controller takes the splits array, and the
        /// partners and the leader need Training.Route.
        /// </summary>
        public override void Initialize(TrainingScreenSettings settings, CancellationToken ct, Action<TrainingPreparedResult> prepareFinished)
        {
            TrainingSessionId = settings.SessionId;
            base.Initialize(settings, ct, prepareFinished);
            unitSystem = userManager.GetUser().UnitSystem;
            InitSplits();
            InitView();
            InitVirtualPartners();
            InitVirtualLeader();
            SetMultiplayer(settings.MultiplayerServerInfo);
            InitTutorial();
            InitTrialChallengeInstructions();
            playbackHelper = new TrainingPlaybackHelper(video, arController);
        }

        /// <summary>
        /// Asks for the next instant ride at the same difficulty as the current one; the result may
        /// be null.
        /// </summary>
        public async Task<InstantRideInfoData> GetNextInstantGroupRide()
        {
            return await instantRideManager.GetNextInstantRideAsync(InstantGroupRide.Info.GetDifficulty());
        }

        /// <summary>
        /// Chooses the next route by mode. The tutorial goes to the route id stored under the A/B
        /// key, instant group rides go to the next instant ride's route, and every other mode uses
        /// the recommendation service for the current route. The result is null when no next ride
        /// or recommendation exists, or when the route details cannot be loaded.
        /// </summary>
        public async Task<RouteInfoData> GetRideNextRoute()
        {
            RouteInfoData nextRoute;

            if (TutorialMode)
            {
                var recommendedRouteId = abTestingManager.Store.GetInt("AB_RECOMMENDED_ROUTE", 80467);
                nextRoute = await GetRideRoute(recommendedRouteId);
            }
            else if (InstantGroupRideMode)
            {
                var nextInstantRide = await GetNextInstantGroupRide();

                if (nextInstantRide == null)
                {
                    return null;
                }

                nextRoute = await GetRideRoute(nextInstantRide.RouteId);
            }
            else
            {
                var recommendation = await recombeeManager.RecommendRideNextRoute(settings.Route.Id.ToString());
                if (recommendation == null)
                {
                    return null;
                }

                // The recommendation's id is parsed with Convert.ToInt32, so a non-numeric id
                // throws FormatException instead of returning null.
                nextRoute = await GetRideRoute(Convert.ToInt32(recommendation.Result.SydenorId));
            }

            return nextRoute;
        }

        /// <summary>
        /// Loads fresh route details with no cancellation; null details give a null route.
        /// </summary>
        public async Task<RouteInfoData> GetRideRoute(int routeId)
        {
            var routeDetails = await routeManager.GetFreshRouteDetailAsync(routeId, CancellationToken.None);
            return routeDetails?.RouteInfo;
        }

        /// <summary>
        /// Moves straight into another ride. The skip flag must be set before FinishTraining and
        /// Close, because the activity handling that Close starts reads it and uploads the activity
        /// without pushing the detail screen. The dashboard is given the route and the selection
        /// message before this screen closes, and then it starts the new ride.
        /// </summary>
        public void RideNext(RouteInfoData nextRoute, InstantRideInfoData instantRideInfoData)
        {
            if (nextRoute == null)
            {
                throw new ArgumentException("nextRoute is required for RideNext method.");
            }

            skipActivityDetailScreen = true;

            FinishTraining();

            var dashboardScreenController = ScreensController.GetComponentInChildren<DashboardScreenController>(true);
            dashboardScreenController.SetRoute(nextRoute);

            messenger.PublishOnUIThread(new RouteSelectedMessage(nextRoute.Id,nextRoute));

            Close();

            // The mode check still reads this controller's settings after Close. An instant group
            // ride without instant ride data is only logged and does not start.
            if (InstantGroupRideMode)
            {
                if (instantRideInfoData == null)
                {
                    log.Error($"RideNext is unsuccessful because InstantGroupRide is null");
                }
                else
                {
                    dashboardScreenController.StartInstantGroup(instantRideInfoData);
                }
            }
            else
            {
                dashboardScreenController.StartJustRide();
            }

            // For the tutorial, Close has already sent the end analytics event with the same route
            // id, so a tutorial Ride Next reports both events.
            if (TutorialMode)
            {
                var routeId = abTestingManager.Store.GetInt("AB_RECOMMENDED_ROUTE", 80467).ToString();
                analyticEventManager.SendAbTestingAnalyticsAsync(routeId, "ride_next_continue_with_recommended_route").AsyncCall();
            }
        }

        protected override void InitTrainingAnalytics()
        {
            base.InitTrainingAnalytics();
            trainingAnalytics.SetDraftingEnabled(DraftingEnabled);
            trainingAnalytics.SetExecutedByTutorial(TutorialMode);
        }

        /// <summary>
        /// Split definitions always come from the route. An online race starts with no known
        /// results, which arrive later through OnlineRaceNetworkController_OnSplitDataChanged,
        /// while a time trial compares against the results passed in the settings. Other modes get
        /// no splits checker.
        /// </summary>
        private void InitSplits()
        {
            splits = RouteUtils.InitSplitsFromRoute(RouteData);
            if (OnlineRace != null)
            {
                SetSplitResults(null);
            }
            else if (TimeTrailMode)
            {
                SetSplitResults(settings.SplitResults);
            }
        }

        /// <summary>
        /// The tutorial's instruction view calls OnTutorialMessageShown as each message appears;
        /// message index 2 adds the tutorial ghost riders.
        /// </summary>
        private void InitTutorial()
        {
            if (!TutorialMode)
            {
                return;
            }

            Screen.InitInstructionsView();
            Screen.InstructionsView.Controller.InitializeTutorial(Training);
            Screen.InstructionsView.Controller.InstructionShown = OnTutorialMessageShown;
        }

        /// <summary>
        /// Trial challenge instructions share the instruction view with the tutorial; each
        /// instruction provides its distance-based part.
        /// </summary>
        private void InitTrialChallengeInstructions()
        {
            var instructions = settings?.TrialChallengeTask?.Instructions;
            if (instructions.IsNullOrEmpty())
            {
                return;
            }

            Screen.InitInstructionsView();
            Screen.InstructionsView.Controller.Initialize(Training, instructions.Select(i => i.DistanceInstruction).ToList());
        }

        /// <summary>
        /// Creates the training by the first data present: online race, then group ride, then
        /// instant group ride, and otherwise a plain route training of the configured activity
        /// type. A drafting online race needs a road bike, so any other bike type triggers a
        /// blocking avatar switch before the race training is created.
        /// </summary>
        protected override void InitTraining()
        {
            if (OnlineRace != null)
            {
                var bikeType = userAvatarManager.BikeType(assetInstanceManager);
                var isRoadBike = bikeType == "road";
                if (OnlineRace.Drafting && !isRoadBike)
                {
                    Screen.ShowTimeTrialBikeNotAllowed();

                    // The avatar switch is awaited synchronously on a worker task; a failure is
                    // only logged, and the race is still created with the current bike.
                    try
                    {
                        Task.Run(async () =>
                        {
                            await ToggleBike();
                        }).WaitAndUnwrapException();
                    }
                    catch (Exception)
                    {
                        log.Error("Error switching to road bike");
                    }
                }

                training = trainingManager.CreateOnlineRaceTraining(RouteData, OnlineRace, TrainingSessionId);
            }
            else if (GroupRide != null)
            {
                training = trainingManager.CreateGroupRiderTraining(RouteData, GroupRide, TrainingSessionId);
            }
            else if (InstantGroupRide != null)
            {
                training = trainingManager.CreateInstantGroupRiderTraining(RouteData, InstantGroupRide, TrainingSessionId);
            }
            else
            {
                training = trainingManager.CreateRouteTraining(RouteData, settings.ActivityTrainingType, TrainingSessionId);
            }

            // Riders that exist when the training is created are registered with the update
            // resolver here; riders added later arrive through Training_RiderAdded.
            Training.RiderAdded += Training_RiderAdded;
            Training.RiderRemoved += Training_RiderRemoved;
            foreach (var r in Training.AllRiders)
            {
                updateResolver.AddRider(r);
            }
        }

        /// <summary>
        /// Two-state toggle shared by InitTraining and DoFinishTraining. When nothing is
        /// remembered, it stores the current avatar setup and switches to the LastAvatarSetup from
        /// local settings. When a setup is remembered, it switches back to that setup and clears
        /// it, so calls alternate between the two setups.
        /// </summary>
        protected async Task ToggleBike()
        {
            var currentAvatarSetup = userManager.GetLocalSettings().LastAvatarSetup;
            if (currentUserAvatarSetup == null)
            {
                currentUserAvatarSetup = avatarInfoManager.GetCurrentUserAvatarSetup();
            }
            else
            {
                currentAvatarSetup = currentUserAvatarSetup;
                currentUserAvatarSetup = null;
            }

            await userAvatarManager.SwitchAvatarSetup(avatarInfoManager, assetInstanceManager, currentAvatarSetup);
        }

        /// <summary>
        /// Checks the main rider's movement with a one-second interval and reports changes to
        /// OnMovingChanged; the same checker also drives the long-inactivity close.
        /// </summary>
        protected override void InitMovingChecker()
        {
            movingChecker = new MovingChecker(Training.MainRider, deviceSetManager, TimeSpan.FromSeconds(1))
            {
                ActivityChangedAction = OnMovingChanged,
            };
        }

        protected override void InitVideo()
        {
            base.InitVideo();

            if (video != null)
            {
                video.Rider = Training?.MainRider;
            }
        }

        protected override void InitMap()
        {
            base.InitMap();
            // The map stays zoomed out until the training runs; StartTrainingInternal and the
            // pause and resume overrides switch this afterwards.
            map.ZoomOutMode = !Training.IsRunning;
            map.FollowedRider = Training.MainRider;
        }

        /// <summary>
        /// Ghost riders are created at most once, only when the settings allow them and an AR
        /// controller exists. In the tutorial the controller is created with its riders hidden, and
        /// OnTutorialMessageShown adds tutorial riders later.
        /// </summary>
        protected override void InitGhostRidersController()
        {
            if (ghostRidersController != null)
            {
                return;
            }

            if (!settings.AreGhostRidersAllowed())
            {
                return;
            }

            if (arController == null)
            {
                return;
            }

            var shouldShowGhostRiders = !TutorialMode;
            ghostRidersController = new RouteGhostRidersController(training, shouldShowGhostRiders);
        }

        protected override void InitTestRidersController()
        {
            if (!BaseTestRidersController.TestRidersAllowed)
            {
                return;
            }

            if (testRidersController != null)
            {
                return;
            }

            if (TutorialMode)
            {
                return;
            }

            testRidersController = new RouteTestRidersController(training, userSettings);
        }

        /// <summary>
        /// The Strava connection type is stored as soon as live segment settings exist, even when
        /// there are no segments, so activity results can still report the connection. A finished
        /// segment triggers the celebration only when live segments are enabled and the result
        /// beats the best time or the personal record.
        /// </summary>
        protected override void InitLiveSegmentsController()
        {
            if (liveSegmentsController != null)
            {
                return;
            }

            if (settings.LiveSegments == null)
            {
                return;
            }

            StravaConnectionType = settings.LiveSegments.ConnectionType;

            if (settings.LiveSegments.Segments.IsNullOrEmpty())
            {
                return;
            }

            liveSegmentsController =
                new LiveSegmentsController(Training, settings.LiveSegments, userManager, messenger)
                {
                    SegmentFinished = (segment, segmentResult) =>
                    {
                        var shouldShowCelebration = liveSegmentsController.LiveSegmentsEnabled &&
                                                (segmentResult.OvercomeBest || segmentResult.OvercomePr);
                        arController.TriggerLiveSegmentCelebration(shouldShowCelebration);
                    }
                };
        }

        /// <summary>
        /// Sets up the on-screen widgets for the mode and passes the shared update resolver to the
        /// altitude chart and the nearby riders list.
        /// </summary>
        private void InitView()
        {
            if (OnlineRace != null)
            {
                // hiding this view, because online race trainings have their own implementation
                Destroy(Screen.FindRiderView.gameObject);
            }

            AltitudeChartController.RouteLength = RouteData.RouteInfo.Length;
            AltitudeChartController.AllowPinDrag = IsPinDragAllowed;
            AltitudeChartController.SetUpdateResolver(updateResolver);
            NearbyRidersController.OnlineRaceMode = OnlineRaceMode;
            NearbyRidersController.SetUpdateResolver(updateResolver);

            Screen.UpdatePauseButton(IsRaceMode, TutorialMode);
            Screen.UpdateLapButton(IsMultiLap);
            Screen.UpdateMainButton(TutorialMode);

            // The starting lap comes from the rider's position. For example, a 30000 m route with
            // 3 laps gives 10000 m per lap, and a rider at 12500 m starts on lap (int)1.25 + 1 =
            // 2.
            if (IsMultiLap)
            {
                var lapLength = RouteData.RouteInfo.Length / OnlineRace.Laps;
                var currentLap = (int)(Training.MainRider.RouteDistance / lapLength) + 1;
                Screen.InitCurrentLapView(currentLap, OnlineRace.Laps);
            }
        }

        /// <summary>
        /// Adds the group-ride or instant-ride virtual leader when the settings allow it. Its
        /// avatar is the real user's setup when a uid is given and found. Otherwise a gender preset
        /// is used, with the skin colour taken from the main rider's body part. An event or
        /// group-ride forced preset for that gender overrides either choice.
        /// </summary>
        private void InitVirtualLeader()
        {
            if (!settings.IsVirtualLeaderAllowed())
            {
                return;
            }

            var leaderSettings =
                GroupRide?.VirtualLeaderSetting ??
                InstantGroupRide?.VirtualLeaderSettings;

            if (leaderSettings == null)
            {
                return;
            }

            UserAvatarSetup avatarSetup = null;

            if (!string.IsNullOrEmpty(leaderSettings.FirebaseUId))
            {
                avatarSetup = GetRealRiderSetup(leaderSettings.FirebaseUId);
            }

            if (avatarSetup == null)
            {
                var presetData = assetInstanceManager.GetPresetData(VirtualRider.GetAvatarPreset(leaderSettings.Gender));

                avatarSetup = new UserAvatarSetupBuilder()
                    .WithPreset(presetData)
                    .Build();

                // When the main rider has no body part, the skin colour is null and is passed to
                // OverrideColors as null.
                var leaderSkinHexColor = Training?.MainRider?.AvatarSetup?.Parts
                    ?.FirstOrDefault(x => x.Category == "body")?.Color;
                avatarSetup.OverrideColors(skinColor: leaderSkinHexColor, clothesColor: null);
            }

            int? forcedPresetOverride;
            if (leaderSettings.Gender == UserGender.Female)
            {
                forcedPresetOverride = settings.EventData?.ForcePresetFemaleId ?? settings.GroupRide?.ForcePresetFemaleId;
            }
            else
            {
                forcedPresetOverride = settings.EventData?.ForcePresetMaleId ?? settings.GroupRide?.ForcePresetMaleId;
            }

            if (forcedPresetOverride != null)
            {
                avatarSetup = assetInstanceManager.ApplyForcedPreset(avatarSetup, forcedPresetOverride.Value);
            }

            leaderSettings.AvatarSetup = avatarSetup;
            leaderSettings.Route = Training.Route;

            var leader = new VirtualRider(leaderSettings);

            Training.AddVirtualRider(leader);
        }

        /// <summary>
        /// Builds one virtual rider per non-null partner entry, using the partner's time series and
        /// the avatar of the real user behind it. Event modes skip partners entirely.
        /// </summary>
        private void InitVirtualPartners()
        {
            if (EventMode)
            {
                return; // Partners are just another virtual riders. We don't support partners in OnlineRace.
            }

            if (settings.VirtualPartners == null || settings.VirtualPartners.Count == 0)
            {
                return;
            }

            loggingManager.SetUserMetadata("partners", settings.VirtualPartners?.Count.ToString());

            var i = 0;

            foreach (var kvp in settings.VirtualPartners)
            {
                var vpData = kvp.Value;
                if (vpData == null)
                {
                    continue;
                }

                var partnerSettings = VirtualRiderSettings.FromVirtualPartnerData(kvp.Key);

                if (partnerSettings.RiderType == VirtualRiderType.MyPersonalBest)
                {
                    partnerSettings.UserName = "PR"; // "You." partner name is a problem because dot is not allowed
                    // by Google analytics as custom parameter value.
                }

                partnerSettings.Route = Training.Route;
                partnerSettings.TimeSeries = vpData.Timeseries;
                partnerSettings.AvatarSetup = GetRealRiderSetup(kvp.Key.FirebaseUid);

                var partner = new VirtualRider(partnerSettings);
                // Colours cycle by the index of the non-null partners. With four rider colours,
                // for example, the fifth partner (i = 4) reuses the first colour.
                partner.SetSkinColor(Colors.SkinColors[i % Colors.SkinColors.Length]);
                partner.SetUserColor(Colors.RiderColors[i % Colors.RiderColors.Length]);

                Training.AddVirtualRider(partner);
                i++;
            }
        }

        private UserAvatarSetup GetRealRiderSetup(string firebaseUid)
        {
            return avatarInfoManager.GetAnyUserAvatarSetup(firebaseUid);
        }

        public void SearchRiders(string s)
        {
            Screen.ReloadRidersList(GetRidersList());
        }

        /// <summary>
        /// Returns 0 for an unknown rider id, otherwise 1 plus the number of riders in the gender
        /// filter who are further along the route. In an online race, riders already at the finish
        /// are left out of that count and the number of finish split results is added instead. For
        /// example, 3 riders ahead and 2 recorded finishers give rank 6. SingleOrDefault throws if
        /// two riders share the id.
        /// </summary>
        public int GetRiderRank(int riderId, int userId, GenderFilter genderFilter)
        {
            var rider = Training.AllRiders.SingleOrDefault(r => r.Id == riderId);
            if (rider == null)
            {
                return 0;
            }

            var rankingRiders = genderFilter == GenderFilter.All ? Training.AllRiders : Training.AllRiders.Where(
                r => genderFilter == GenderFilter.Men ? r.Gender == UserGender.Male : r.Gender == UserGender.Female
            );

            if (OnlineRaceMode)
            {
                var riderRank = 1 + rankingRiders.Count(r => !r.IsAtFinish && r.RouteDistance > rider.RouteDistance);
                return riderRank + (splitsChecker?.FinishSplitResults?.Count ?? 0);
            }
            else
            {
                return 1 + rankingRiders.Count(r => r.RouteDistance > rider.RouteDistance);
            }
        }

        /// <summary>
        /// Moves the main rider to the other rider's route distance; an unknown id does nothing.
        /// </summary>
        public void SkipToRider(int riderId)
        {
            var r = Training.AllRiders.SingleOrDefault(r => r.Id == riderId);
            if (r == null)
            {
                return;
            }

            Training.MainRider.RouteDistance = r.RouteDistance;
        }

        /// <summary>
        /// Sorts the splits by distance, the results by distance and each result's user times by
        /// time before handing them to a new checker. The checker starts from the main rider's
        /// current route distance, and its pass callback is OnRiderPassSplit.
        /// </summary>
        private void SetSplitResults(IEnumerable<RouteSplitResultData> splitResults)
        {
            var orderedSplits = splits?.OrderBy(s => s.Distance).ToList();

            var orderedSplitResults = splitResults?.OrderBy(r => r.Distance).ToList();
            if (orderedSplitResults != null)
            {
                foreach (var rsr in orderedSplitResults)
                {
                    rsr.UserResults = rsr.UserResults?.OrderBy(r => r.Time).ToList();
                }
            }
            splitsChecker = new SplitsChecker(orderedSplits, orderedSplitResults, Training.MainRider.RouteDistance)
            {
                SplitPassed = OnRiderPassSplit,
            };
        }

        /// <summary>
        /// Ghost rider updates are held back while the main rider's pin is being dragged on the
        /// altitude chart.
        /// </summary>
        protected override void UpdateGhostRiders()
        {
            if (AltitudeChartController.MainRiderDragging)
            {
                // some "snap" dragging issues are hidden beneath the rider dragging
                return;
            }

            base.UpdateGhostRiders();
        }

        /// <summary>
        /// Picks the network controller for the mode: the race controller for online races, the
        /// group-ride controller for group rides, and the plain ride controller for everything
        /// else. The tutorial gets none, and missing server info only shows a warning, so
        /// networkController stays null in both cases.
        /// </summary>
        private void SetMultiplayer(MultiplayerServerInfo serverInfo)
        {
            if (TutorialMode)
            {
                return;
            }

            if (serverInfo == null)
            {
                FlashMessageFactory.Create(I18n.Other.Get("netMultiplayerInitializeFail"), FlashMessageType.Warning, FlashMessageLocation.Bottom, 6).Show();
                return;
            }

            var networkSettings = GetNetworkControllerSettings(serverInfo);

            log.Info("Multiplayer server info has been set: " + networkSettings.MpEndPointUrl);

            if (OnlineRaceMode)
            {
                var nc = new NetworkControllerRaceRide(training as RaceTraining, splits.ToArray(), networkSettings, messenger);
                nc.SplitDataChanged += OnlineRaceNetworkController_OnSplitDataChanged;
                networkController = nc;
            }
            else if (GroupRideMode)
            {
                networkController = new NetworkControllerGroupRide(training as GroupRideTraining, eventManager, networkSettings, messenger);
            }
            else
            {
                // Instant group rides also take this branch; because their training is a
                // GroupRideTraining, they keep incoming riders even when the remote settings hide
                // net riders.
                if (userManager.GetRemoteSettings().HideNetRiders && !(training is GroupRideTraining))
                {
                    networkSettings.ConnectionLimitation |= ConnectionLimitationStatus.IncomingLimitation;
                }

                networkController = new NetworkControllerRide(Training, networkSettings, messenger);
            }

            // The connection limitation is read after the controller is built, so it includes the
            // incoming limitation added above.
            trainingAnalytics.SetMpConnectionLimitation(networkController.ConnectionLimitation);

            networkController.RiderConnected += NetworkController_OnRiderConnected;
            networkController.RiderDisconnected += NetworkController_OnRiderDisconnected;
            networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;

            trainingNetworkMonitoring =
                new TrainingNetworkMonitoring(analyticEventManager, messenger, networkController.MpSessionMonitor);
        }

        /// <summary>
        /// Receives split results from the race server and passes them to the splits checker. When
        /// the finish split (the last index) arrives while the main rider is already at the finish,
        /// it shows the results dialog. The position is the rider's index in the results sorted by
        /// time: times 3550, 3600 and 3700 with the user at 3600 give position 2. If the user is
        /// not in the list, the rank is computed from the local event time.
        /// </summary>
        private void OnlineRaceNetworkController_OnSplitDataChanged(int splitIndex, List<UserSplitResultData> splitResults)
        {
            splitsChecker?.SetSplitResults(splitIndex, splitResults);

            var isFinished = splitIndex == splits.Count - 1;
            if (Training.MainRider.IsAtFinish && isFinished)
            {
                var result = splitResults.Find(r => r.UserId == userManager.GetUser().Id);
                int position;
                if (result != null)
                {
                    position = splitResults
                        .OrderBy(r => r.Time)
                        .ToList()
                        .IndexOf(result) + 1;

                    result.Position = position;

                    ShowResultsDialog(splitResults, result);
                }
                else
                {
                    var finishTime = ((RaceTraining) training).EventTime;
                    position = SplitsHelper.GetSplitRank(finishTime, splitResults, true);
                    result = CreateUserResult(Training.MainRider, finishTime, position);

                    ShowResultsDialog(splitResults, result);
                }
            }
        }

        /// <summary>
        /// A magnet-mode leader who disconnects after finishing only marks the leader as finished,
        /// which keeps the disconnected overlay hidden; any other leader disconnect shows the
        /// dialog. The rider is removed from the training in every case.
        /// </summary>
        private void NetworkController_OnRiderDisconnected(NetRider rider)
        {
            if (UseMagnetMode && GroupRideTraining.IsLeader(rider))
            {
                if (rider.Status == RiderStatus.Finished)
                {
                    GroupRideTraining.LeaderFinished = true;
                }
                else
                {
                    Screen.ShowGroupRideLeaderDisconnectedDialog();
                }
            }

            Training.RemoveNetRider(rider);
        }

        /// <summary>
        /// A reconnecting leader closes the disconnected dialog before the rider is added, and the
        /// net rider count goes into the crash metadata.
        /// </summary>
        private void NetworkController_OnRiderConnected(NetRider rider)
        {
            if (UseMagnetMode && GroupRideTraining.IsLeader(rider))
            {
                Screen.HideGroupRideLeaderDisconnectedDialog();
            }

            Training.AddNetRider(rider);
            loggingManager.SetUserMetadata("net_riders", Training.NetRiders.Count.ToString());
        }

        /// <summary>
        /// Only route riders go into the update resolver, but any added rider marks the list for a
        /// rebuild.
        /// </summary>
        private void Training_RiderAdded(IRider rider)
        {
            if (rider is IRouteRider routeRider) updateResolver.AddRider(routeRider);
            needsUpdateRidersList = true;
        }

        private void Training_RiderRemoved(int riderId)
        {
            updateResolver.RemoveRider(riderId);
            needsUpdateRidersList = true;
        }

        /// <summary>
        /// With a countdown the start waits for UpdateCountDown to reach zero; without one the
        /// training starts at once.
        /// </summary>
        protected override void DoStartTraining()
        {
            if (IsCountdownEnabled)
            {
                InitRaceCountdown();
            }
            else
            {
                StartTrainingInternal();
            }
        }

        /// <summary>
        /// Only the first call arms the countdown, so repeated start requests during a running
        /// countdown do not restart it.
        /// </summary>
        private void InitRaceCountdown()
        {
            if (countDown == float.MinValue)
            {
                countDown = CountDownTimeSeconds;
            }
        }

        /// <summary>
        /// Starts the main training and wires up finish, saving, lap and pin-drag handling. In
        /// event mode, UpdateCountDown calls this on every frame once the countdown is at or below
        /// zero, so a start skipped for missing network data is tried again on later frames. The
        /// handlers are attached only after a successful Start and are detached in
        /// DoFinishTraining.
        /// </summary>
        private void StartTrainingInternal()
        {
            if (EventMode && !networkController.DataReceived)
            {
                return;
            }

            if (!training.Start())
            {
                return;
            }

            AddCareerSession(training);

            loggingManager.SetUserMetadata("training", "YES");

            Training.MainRider.FinishLineCrossed += MainRider_FinishLineCrossed;
            Training.SavingActivity += SaveLastPositions;
            playbackHelper?.Resume();

            if (map != null)
            {
                map.ZoomOutMode = false;
            }

            if (GroupRideTraining != null)
            {
                GroupRideTraining.TrainingCompleted += OnTrainingCompleted;

                // Shows the leader-disconnected dialog at start when magnet mode has no leader and
                // the group ride's TotalTime is already above 5.
                if (UseMagnetMode && GroupRideTraining.Leader == null && GroupRideTraining.TotalTime > 5D)
                {
                    Screen.ShowGroupRideLeaderDisconnectedDialog();
                }

                if (Screen.MagnetView is DetailMagnetView magnetView)
                {
                    magnetView.MaxGapSeconds = (float) GroupRideTraining.MaxMagnetTimeGap;
                }
            }

            // Also used by the companion-app ChangePosition message. The new distance is clamped
            // to [0, Length - 1]: on a 20000 m route, 25000 becomes 19999 and -10 becomes 0. Video
            // updates stop until 0.5 s after the last drag, and the training is flagged as skipped
            // and distance-changed for analytics.
            AltitudeChartController.MainRiderPositionChangedAction = d =>
            {
                Training.MainRider.RouteDistance = Math.Max(0, Math.Min(RouteData.RouteInfo.Length - 1, d));

                if (screen is TrainingScreenDesktop tsd)
                {
                    tsd.UpdateNavigation();
                }

                lastDistanceChanged = DateTime.UtcNow;

                if (video != null)
                {
                    video.VideoPlayerControl.AllowUpdate = false;
                }

                trainingAnalytics.SetTrainingPartSkipped(true);

                Training.DistanceChanged = true;
            };

            CurrentValuesViewController.SydenorRider = Training.MainRider;

            if (Screen is TrainingScreenDesktop t)
            {
                t.UpdateNavigation();
            }

            if (training is EventTraining eventTraining && networkController is NetworkControllerRaceWatch raceNc)
            {
                if (raceNc != null && eventTraining.EventTime > 10)
                {
                    raceNc.RequestSplitResults((short)(splits.Count - 1));
                }
            }
        }

        /// <summary>
        /// Restores the saved position for this route with the same clamp as a pin drag.
        /// </summary>
        public void ResumeFromSavedPosition()
        {
            Training.MainRider.RouteDistance = Math.Max(0, Math.Min(RouteData.RouteInfo.Length - 1, userManager.GetRemoteSettings().RouteLastPositions[RouteData.Id]));
        }

        /// <summary>
        /// Caps the distance at the route length and saves it only beyond 5% of the route. On a
        /// 40000 m route, for example, 1500 m (3.75%) is not saved and 3000 m (7.5%) is. Also runs
        /// from the training's SavingActivity event.
        /// </summary>
        public void SaveLastPositions()
        {
            double distance = Training.MainRider.RouteDistance;

            if (distance > Training.Route.Length)
            {
                distance = Training.Route.Length;
            }

            // save last position only when user rode at least cca 5% of route length to avoid unintended "almost end" saving.
            if (distance / Training.Route.Length > 0.05f)
            {
                userManager.Save(s => { s.RouteLastPositions[RouteData.Id] = distance; });
            }
        }

        /// <summary>
        /// Stores the full route length as the last position when the finish line is crossed.
        /// </summary>
        private void UpdateRouteProgressFinished()
        {
            userManager.Save(s => { s.RouteLastPositions[RouteData.Id] = RouteData.RouteInfo.Length; });
        }

        private void OnTrainingCompleted(object sender, EventArgs e)
        {
            FinishGroupRide();
        }

        /// <summary>
        /// A running training first asks for confirmation. Otherwise warm-up, training and
        /// cool-down are finished in that order, so each one's analytics are sent before the screen
        /// closes.
        /// </summary>
        public void EndRide()
        {
            if (training.IsRunning)
            {
                Screen.ShowEndTrainingConfirmationDialog(IsRaceMode);
                return;
            }

            FinishWarmUp();
            FinishTraining();
            FinishCoolDown();
            Close();
        }

        public void SkipTutorial()
        {
            if (!TutorialMode)
            {
                return;
            }

            Screen.ShowSkipTutorialConfirmationDialog();
        }

        /// <summary>
        /// Does nothing where pausing is not allowed, and also when the training is neither paused
        /// nor running.
        /// </summary>
        public void PauseOrResume()
        {
            if (!IsPauseAllowed)
            {
                return;
            }

            if (training.IsPaused)
            {
                ResumeTraining();
            }
            else if (training.IsRunning)
            {
                PauseTraining();
            }
        }

        /// <summary>
        /// Races and time trials never pause here. At the finish, pausing offers Ride Next when it
        /// is enabled and otherwise ends and closes the ride; MainRider_FinishLineCrossed reaches
        /// this through PauseTraining in the other modes.
        /// </summary>
        protected override void DoPauseTraining()
        {
            if (training.IsPaused || IsRaceOrTimeTrialMode)
            {
                return;
            }

            base.DoPauseTraining();

            if (map != null)
            {
                map.ZoomOutMode = true;
            }

            if (Training.MainRider.IsAtFinish)
            {
                if (IsRideNextEnabled)
                {
                    Screen.ShowRideNextDialog();
                }
                else
                {
                    FinishTraining();
                    Close();
                }
            }
            else
            {
                Screen.ShowTrainingPausedDialog();
            }
        }

        protected override void DoResumeTraining()
        {
            if (map != null)
            {
                map.ZoomOutMode = false;
            }

            Screen.HideDialog<TrainingPausedDialog>();
        }

        /// <summary>
        /// Undoes what the ride set up. A drafting online race toggles the bike back and the
        /// position is saved; AR and video are paused and every training handler is detached. A
        /// tutorial records completion and logs the tutorial event with the distance ridden.
        /// </summary>
        protected override void DoFinishTraining()
        {

            // The bike switch runs synchronously, and a failure is only logged, so finishing still
            // continues.
            if (OnlineRace?.Drafting == true)
            {
                try
                {
                    Task.Run(async () =>
                    {
                        await ToggleBike();
                    }).WaitAndUnwrapException();
                }
                catch (Exception)
                {
                    log.Error("Error switching back to original bike frame.");
                }
            }

            SaveLastPositions();
            // The panorama-used event is sent only when the AR controller passed the panorama.
            if (arController != null && arController.PassedPanorama)
            {
                analyticEventManager.CreatePanoramaUsedEvent(
                        RouteData.Id,
                        userManager.GetRemoteSettings().AllowPanorama,
                        AnalyticPanoramaModeType.Training)
                    .SendAsync()
                    .AsyncCall();
            }

            if (arController != null)
            {
                arController.Pause();
            }

            if (video != null)
            {
                video.VideoPlayer.Pause();
            }

            Training.MainRider.FinishLineCrossed -= MainRider_FinishLineCrossed;
            Training.SavingActivity -= SaveLastPositions;
            Training.RiderAdded -= Training_RiderAdded;
            Training.RiderRemoved -= Training_RiderRemoved;
            CurrentValuesViewController.SydenorRider = null;

            if (GroupRideTraining != null)
            {
                GroupRideTraining.TrainingCompleted -= OnTrainingCompleted;
            }

            if (TutorialMode)
            {
                onboardingManger.SaveRideTutorialCompleted();

                brazeController?.LogCustomEvent(
                    new TutorialRideFinishedEvent(
                        RouteData.RouteInfo.Id,
                        Training.MainRider.Distance,
                        RouteData.RouteInfo.Length)
                );
            }
        }

        /// <summary>
        /// Warm-up is a separate training with its own activity, saved according to the user
        /// setting and counted for career points. A second call while a warm-up is active does
        /// nothing. In event and instant modes the dialog is shown in its event form.
        /// </summary>
        public void StartWarmUp()
        {
            if (warmUp != null)
            {
                return;
            }

            var title = "Warm Up - " + RouteData.RouteInfo.Name;
            warmUp = trainingManager.CreateWarmUpTraining(title, TrainingSessionId);

            warmUp.ShouldSaveActivity = userSettings.SaveWarmupAndCooldownActivity;

            warmUp.Start();
            // Unity's bool conversion also treats a destroyed AR controller as absent.
            if (arController)
            {
                arController.InWarmUp = true;
            }

            AddCareerSession(warmUp);

            Screen.ShowWarmUpDialog(EventMode || InstantGroupRideMode);
            CurrentValuesViewController.SydenorRider = warmUp.MainRider;
        }

        /// <summary>
        /// Ends the warm-up, records its duration in the main training analytics and sends its own
        /// completion event. warmUp is then cleared, which makes InWarmup false and stops
        /// UpdateWarmup.
        /// </summary>
        public void FinishWarmUp()
        {
            if (warmUp == null)
            {
                return;
            }

            warmUp.Finish();

            trainingAnalytics.SetWarmupDuration(warmUp.Time);
            trainingAnalyticsManager.SendActivityCompletedAsync(warmUp,
                VideoAvailable, ConnectionLimitation, GetPowerAvailableRatio()).AsyncCall();

            warmUp = null;
            if (arController)
            {
                arController.InWarmUp = false;
            }

            Screen.HideWarmUpDialog();
            CurrentValuesViewController.SydenorRider = null;
        }

        /// <summary>
        /// Same pattern as the warm-up: a separate training for the cool-down, counted for career
        /// points, with its live values shown in the current values view. Calls while one is active
        /// do nothing.
        /// </summary>
        public void StartCoolDown()
        {
            if (coolDown != null)
            {
                return;
            }

            var title = "Cool Down - " + RouteData.RouteInfo.Name;
            coolDown = trainingManager.CreateCoolDownTraining(title, TrainingSessionId);

            coolDown.ShouldSaveActivity = userSettings.SaveWarmupAndCooldownActivity;

            coolDown.Start();

            AddCareerSession(coolDown);

            Screen.ShowCooldownDialog();
            CurrentValuesViewController.SydenorRider = coolDown.MainRider;
        }

        /// <summary>
        /// Records the cool-down duration, sends its completion event and clears the field so
        /// InCooldown turns false.
        /// </summary>
        public void FinishCoolDown()
        {
            if (coolDown == null)
            {
                return;
            }

            coolDown.Finish();

            trainingAnalytics.SetCooldownDuration(coolDown.Time);
            trainingAnalyticsManager.SendActivityCompletedAsync(coolDown,
                VideoAvailable, ConnectionLimitation, GetPowerAvailableRatio()).AsyncCall();

            coolDown = null;

            Screen.HideCoolDownDialog();
            CurrentValuesViewController.SydenorRider = null;
        }

        /// <summary>
        /// Closes without the confirmation checks. Analytics must run before the network ends and
        /// before the trainings are cleared in FinishTrainings; the activity is created next, and
        /// the trainings are disposed last.
        /// </summary>
        public void ForceClose()
        {
            log.Info("Closing training screen");
            base.Close();
            ResetCrashReporterHandler();
            FinishTrainings();
            EndNetworkConnection();
            CreateActivityAndShowDetailScreen();

            warmUp?.Dispose();
            Training?.Dispose();
            coolDown?.Dispose();
        }

        /// <summary>
        /// The tutorial analytics event is sent on every close attempt, even when the race
        /// confirmation dialog then keeps the screen open.
        /// </summary>
        public override void Close()
        {
            if (TutorialMode)
            {
                var routeId = abTestingManager.Store.GetInt("AB_RECOMMENDED_ROUTE", 80467).ToString();
                analyticEventManager.SendAbTestingAnalyticsAsync(routeId, "ride_next_end_with_recommended_route").AsyncCall();
            }

            if (ShowOnlineRaceConfirmDialog())
            {
                return;
            }

            ForceClose();
        }

        /// <summary>
        /// An online race rider at the finish whose finish the server has not yet confirmed sees a
        /// confirmation dialog instead of closing. UpdateFinishedStatusConfirmed later hides it and
        /// starts the cool-down.
        /// </summary>
        private bool ShowOnlineRaceConfirmDialog()
        {
            var isOnlineRaceNotConfirmed =
                (OnlineRaceMode && Training.MainRider.IsAtFinish &&
                    (networkController is NetworkControllerRaceRide) && !((NetworkControllerRaceRide)networkController).IsFinishStatusConfirmed);
            if (isOnlineRaceNotConfirmed)
            {
                Screen.ShowEndOnlineRaceConfirmationDialog();
            }

            return isOnlineRaceNotConfirmed;
        }

        private void ResetCrashReporterHandler()
        {
            loggingManager.SetUserMetadata("training", "NO");
            loggingManager.SetUserMetadata("partners", null);
            loggingManager.SetUserMetadata("net_riders", null);
        }

        /// <summary>
        /// With no network controller, both outgoing and incoming limitation are reported.
        /// </summary>
        public ConnectionLimitationStatus ConnectionLimitation =>
            networkController?.ConnectionLimitation ?? (ConnectionLimitationStatus.OutgoingLimitation | ConnectionLimitationStatus.IncomingLimitation);

        /// <summary>
        /// Share of elapsed screen time in which a power value was present. For example, 540 s with
        /// power out of 600 s gives 0.9. The result is -1 when no time has passed.
        /// </summary>
        public double GetPowerAvailableRatio()
        {
            var trainingDuration = Time.time - startTime;
            return trainingDuration > 0 ? powerAvailableTime / trainingDuration : -1;
        }

        /// <summary>
        /// Sends the end-of-ride analytics, monitoring data and the trial challenge activity while
        /// Training still exists, and clears all trainings only after that. Only valid completed
        /// live segments count as successes.
        /// </summary>
        private void FinishTrainings()
        {
            trainingAnalytics.SetPowerAvailable(GetPowerAvailableRatio());
            trainingAnalytics.SetTrainingData(Training, Time.frameCount);

            trainingNetworkMonitoring?.Send(TrainingSessionId);
            EndFrameRateMonitoring(TrainingSessionId);
            trialChallengeManager.FinishChallengeTaskActivity(Training, TrainingSessionId).AsyncCall();

            trainingPerformanceAnalytics.WithTraining(Training)
                .WithFpsData(TrainingAnalyticsFpsData.Create(analyticsFpsCounter))
                .SendAsync()
                .AsyncCall();

            var liveSegmentSuccessCount = liveSegmentsController?.CompletedSegments
                ?.Where(s => s.IsValid)
                ?.Count() ?? 0;
            liveSegmentAnalytics.WithTraining(Training)
                .WithCompletedCount(liveSegmentSuccessCount)
                .WithStravaStatus(liveSegmentsController?.ConnectionType ?? LiveSegmentConnectionType.None)
                .SendAsync()
                .AsyncCall();

            trainingAnalyticsManager.SendActivityCompletedAsync(this).AsyncCall();

            trainingManager.ClearAllTrainings();
        }

        /// <summary>
        /// Detaches every handler that SetMultiplayer attached, including the race split handler,
        /// before ending the client, so no callback reaches this controller afterwards.
        /// </summary>
        private void EndNetworkConnection()
        {
            if (networkController != null)
            {
                networkController.RiderConnected -= NetworkController_OnRiderConnected;
                networkController.RiderDisconnected -= NetworkController_OnRiderDisconnected;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;
                if (networkController is NetworkControllerRaceRide nc)
                {
                    nc.SplitDataChanged -= OnlineRaceNetworkController_OnSplitDataChanged;
                }

                networkController.EndClient();
                networkController = null;
            }

            if (trainingNetworkMonitoring != null)
            {
                trainingNetworkMonitoring = null;
            }
        }

        /// <summary>
        /// The view mode change is animated only while the training runs.
        /// </summary>
        protected override bool AnimateViewModeChange()
        {
            return training != null && training.IsRunning;
        }

        /// <summary>
        /// async void, so exceptions after the first await are not returned to the caller. On the
        /// Ride Next path the activity is uploaded directly, and any session snapshots follow once
        /// the activity has a server id. On the other paths, a created activity opens the detail
        /// screen, and no activity ends the SignalR training session.
        /// </summary>
        protected override async void CreateActivityAndShowDetailScreen()
        {
            var activity = CreateActivity(out var uploadState);

            if (skipActivityDetailScreen)
            {
                trainingAnalytics.Send(activity != null);

                activity = await activityManager.UploadActivityAsync(activity);

                if (!String.IsNullOrEmpty(activity.ServerId))
                {
                    var snapshotsSent = await bte.UploadSnapshots(activity.ServerId, activity.SessionId.ToString());

                    if (snapshotsSent)
                    {
                        FlashMessageFactory.Create(I18n.Other.Get("snapshotsUploaded"), FlashMessageType.Info,
                            FlashMessageLocation.Bottom, 6).Show();
                    }
                }
            }
            else if (activity != null)
            {
                MultiLapResultData multiLapResult = null;
                PowerSavingsResultData powerSavingsResult = null;
                var groupRideTraining = training as GroupRideTraining;
                // Power savings are shown to group-ride riders who are not the leader. Otherwise a
                // finished multi-lap race shows its best lap against the average lap, for example
                // 5400 s over 3 laps gives 1800 s.
                if (groupRideTraining != null && groupRideTraining.GetLeaderId() != groupRideTraining.MainRider.UserId)
                {
                    powerSavingsResult = new PowerSavingsResultData(Training.MainRider.SamplesBuffers[SydenorAttribute.Power].Average, groupRideTraining.PowerSaving);
                }
                else if (IsMultiLap && multiLapBestLap != null && Training.MainRider.IsAtFinish)
                {
                    multiLapResult = new MultiLapResultData(multiLapBestLap.MovingTime, training.Time / OnlineRace.Laps);
                }
                // Live segment results are attached only when Strava segments are allowed.
                var liveSegmentsResults = !StravaSegmentsAllowed ? null:
                    new ActivityLiveSegmentResultsData
                    {
                        LiveSegments = liveSegmentsController?.CompletedSegments,
                        ConnectionType = StravaConnectionType
                    };
                ShowActivityDetailScreen(activity, uploadState, liveSegmentsResults, multiLapResult, powerSavingsResult);
                trainingAnalytics.Send(true);
            }
            else
            {
                trainingAnalytics.Send(false);
                signalRAppStateProvider?.EndTrainingSessionState(training, null);
            }
        }

        /// <summary>
        /// Builds the detail screen and passes it the career points and the level-up screenshot.
        /// The screenshot field is reset after the hand-over, so a later screen does not reuse it.
        /// If setting the data fails, the SignalR session ends and an error message is shown
        /// instead of the screen.
        /// </summary>
        private void ShowActivityDetailScreen(
            ActivityData activity,
            ActivityUploadState uploadState,
            ActivityLiveSegmentResultsData liveSegmentsResults,
            MultiLapResultData multiLapResult = null,
            PowerSavingsResultData powerSavingsResult = null)
        {
            var screen = UIScreen.CreateScreen<ActivityDetailScreenBase, ActivityDetailScreenDesktop,
                ActivityDetailScreenMobile, ActivityDetailScreenDesktop>();

            try
            {
                screen.Controller.SetActivityData(activity, uploadState, Training.MainRider, training.Time,
                    RoundedCareerPointsPedalling, RoundedCareerPointsAchievements, liveSegmentsResults, multiLapResult, powerSavingsResult);

                signalRAppStateProvider?.SetTrainingSessionSummary(screen.Controller.SignalRActivityData);

                screen.Controller.LevelUpScreenshot = LevelUpScreenshot;
                LevelUpScreenshot = new(null, null);

                ScreensController.Push(screen);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to show activity detail, SetActivityData failed");
                signalRAppStateProvider?.EndTrainingSessionState();
                FlashMessageFactory
                    .CreateError("Oops, something went wrong, unable to show activity detail.",
                        FlashMessageLocation.Bottom, 6).Show();
            }
        }

        /// <summary>
        /// A lap is created only when a training exists.
        /// </summary>
        public Lap CreateLap()
        {
            if (training == null)
            {
                return null;
            }

            return Training.Lap();
        }

        /// <summary>
        /// The tutorial has no menu. Video and map entries are both shown only for routes with
        /// video. Multi-lap races lose the manual lap button because their laps come from split
        /// crossings. Every button is disabled while an end or pause dialog is open or the training
        /// is not running.
        /// </summary>
        public override void ShowMenu()
        {
            if (TutorialMode)
            {
                return;
            }

            var screen = UIScreen.CreateScreen<MenuScreen, MenuScreenDesktop, MenuScreenMobile, MenuScreenDesktop>();

            var controller = screen.Controller;

            screen.Video.Active = RouteData.RouteInfo.HasVideo;
            controller.VideoAction = () => { ShowVideo(); };

            screen.Map.Active = RouteData.RouteInfo.HasVideo;
            controller.MapAction = () =>
            {
                ShowMap(true);
            };

            controller.ARUnavalailable = arController == null;

            if (settings.IsFindRiderAllowed())
            {
                // Find Rider is not clickable once the main rider has finished.
                screen.FindRider.Button.Interactable = !Training.MainRider.IsAtFinish;
                controller.FindRiderAction = Screen.ToggleFindRider;
                screen.FindRider.IsOn = Screen.FindRiderView != null && Screen.FindRiderView.Active;
            }
            else
            {
                screen.RemoveFindRiderButton();
            }

            screen.Statistics.IsOn = Screen.StatisticsView != null && Screen.StatisticsView.Active;
            controller.StatisticsAction = Screen.ToggleStatistics;

            if (IsMultiLap)
            {
                screen.RemoveLapButton();
            }
            else
            {
                controller.LapAction = () =>
                {
                    var lap = CreateLap();
                    Screen.ShowLap(lap);
                };
            }

            controller.EndRideAction = EndRide;
            controller.Race = IsRaceOrTimeTrialMode || EventMode || InstantGroupRideMode;

            ScreensController.Push(screen);
            screen.Controller.SetDisabledButtons(
                Screen.EndRideConfirmationDialogDisplayed || Screen.TrainingPausedDialogDisplayed,
                training == null || !training.IsRunning
            );
        }

        /// <summary>
        /// Auto-resume applies only to the main training, and only when no warm-up or cool-down is
        /// active, the training is paused, the rider has started moving and auto-resume is on. Any
        /// movement clears the auto-paused flag.
        /// </summary>
        protected override void OnMovingChanged(bool isMoving)
        {
            if (JustRide)
            {
                Screen.CheckAndUpdateContinueOrRestartDialog(isMoving);
            }

            if (warmUp == null && coolDown == null && training != null && training.IsPaused && isMoving && autoResume)
            {
                ResumeTraining();
            }

            if (isMoving)
            {
                autoPaused = false;
            }
        }

        /// <summary>
        /// The order matters: when UpdateTraining returns true, the screen was closed for
        /// inactivity, so the warm-up, cool-down and video updates are skipped for that frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            UpdateOnlineRaceTimeSync();
            CheckNetworkLatency();
            UpdateFinishedStatusConfirmed();
            UpdateCountDown();
            UpdateNetworkController();
            UpdateLapButton();
            UpdateRidersListIfNeeded();
            UpdateMagnetView();

            if (UpdateTraining())
            {
                return;
            }

            UpdateWarmup();
            UpdateCooldown();
            UpdateVideoPlayerControl();
        }

        /// <summary>
        /// Refreshes server time while an event is prepared and more than 60 s away, once the
        /// current sync expires in under 10 minutes.
        /// </summary>
        private void UpdateOnlineRaceTimeSync()
        {
            if (EventMode && training.IsPrepared && SecondsToStart > 60 && eventManager.ServerTimeSynchronizationExpiresIn < SyncTimeRefreshTrigger)
            {
                eventManager.StartServerTimeSynchronization();
            }
        }

        private void CheckNetworkLatency()
        {
            if (networkController == null)
            {
                return;
            }

            var now = DateTime.UtcNow;
            // DateTime ticks are 100 ns, so 10,000,000 ticks is one second and latency is sampled
            // at most once per second.
            if (now.Ticks - lastLatencyCheckTimestamp < 10000000L)
            {
                return;
            }

            lastLatencyCheckTimestamp = DateTime.UtcNow.Ticks;

            if (networkController.ClientLatency > MaxClientLatency)
            {
                latencyOverMaximumCounter++;
                if (latencyOverMaximumCounter > LatencyWarningDisplayInterval)
                {
                    UIFlashMessage flashMessage;
                    // Streamed video gets a warning that mentions downloading the video; other
                    // sources get the general warning.
                    if (video != null && video.VideoSource == VideoSource.Stream)
                    {
                        flashMessage = FlashMessageFactory.CreateWarning(
                            I18n.Training.Get("latencyWarningDownloadVideoCycling"),
                            FlashMessageLocation.Bottom, 6);
                    }
                    else
                    {
                        flashMessage = FlashMessageFactory.CreateWarning(I18n.Training.Get("latencyWarning"),
                            FlashMessageLocation.Bottom, 6);
                    }

                    flashMessage.Show();

                    latencyOverMaximumCounter = 0;
                }
            }
            else
            {
                latencyOverMaximumCounter = 0;
            }
        }

        /// <summary>
        /// Lists visible riders by route distance, furthest first. When the Find Rider search box
        /// has text, only names that contain it are kept, compared case-insensitively via ToLower.
        /// </summary>
        public List<RiderWrapper> GetRidersList()
        {
            var wrappers = Training.AllRiders
                .Where(r => !r.HiddenInRiderListViews)
                .OrderByDescending(r => r.RouteDistance)
                .Select(r => r.ConvertToWrapperClass());

            var searchText = Screen.FindRiderView != null ? Screen.FindRiderView.SearchInputField.Text : null;
            if (!string.IsNullOrEmpty(searchText))
            {
                wrappers = wrappers.Where(r => r.NameLong.ToLower().Contains(searchText.ToLower()));
            }

            return wrappers.ToList();
        }

        /// <summary>
        /// In an online race the cool-down starts only when the confirmation dialog was actually
        /// visible and is now hidden. In a group ride it starts once the finish is confirmed or
        /// more than 4 s have passed since the finish packet was sent; StartCoolDown ignores
        /// repeats while a cool-down is active.
        /// </summary>
        private void UpdateFinishedStatusConfirmed()
        {
            if (OnlineRaceMode && networkController is NetworkControllerRaceRide nc && nc.IsFinishStatusConfirmed)
            {
                if (Screen.HideEndOnlineRaceConfirmationDialog())
                {
                    StartCoolDown();
                }
            }

            if (GroupRideMode && networkController is NetworkControllerGroupRide gnc)
            {
                if (gnc.FinishedConfirmed ||
                    (gnc.FinishPacketTimeStamp != TimeSpan.MinValue &&
                     gnc.TimeSinceFinishPacketSend(Clock.Now).TotalSeconds > 4))
                {
                    StartCoolDown();
                }
            }
        }

        private void UpdateNetworkController()
        {
            networkController?.Update();
        }

        private void UpdateLapButton()
        {
            if (screen is TrainingScreenDesktop s)
            {
                s.LapButton.Interactable = training != null && training.IsRunning;
            }
        }

        /// <summary>
        /// Rebuilds the list at most once per frame after riders were added or removed.
        /// </summary>
        public void UpdateRidersListIfNeeded()
        {
            if (needsUpdateRidersList)
            {
                Screen.ReloadRidersList(GetRidersList());
                needsUpdateRidersList = false;
            }
        }

        /// <summary>
        /// Maps companion-app actions to the same methods as the on-screen controls. Stop during
        /// warm-up ends the ride. With cool-down enabled it finishes the training, hides any pause
        /// dialog and starts the cool-down; otherwise it ends the ride. EndWarmup is ignored in
        /// events, whose start follows the schedule.
        /// </summary>
        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            switch (message.Action)
            {
                case CompAppIncomingActionType.Pause:
                    PauseTraining();
                    break;
                case CompAppIncomingActionType.Resume:
                    ResumeTraining();
                    break;
                case CompAppIncomingActionType.CreateLap:
                    var lap = CreateLap();
                    Screen.ShowLap(lap);
                    break;
                case CompAppIncomingActionType.Stop:
                    if (warmUp != null)
                    {
                        EndRide();
                        return;
                    }

                    if (CoolDownEnabled)
                    {
                        FinishTraining();

                        if (screen is TrainingScreenBase { TrainingPausedDialogDisplayed: true })
                        {
                            Screen.HideDialog<TrainingPausedDialog>();
                        }
                        StartCoolDown();
                    }
                    else
                    {
                        EndRide();
                    }

                    break;
                case CompAppIncomingActionType.EndWarmup:

                    if (EventMode)
                    {
                        return; // Starting an event is not permitted.
                    }

                    FinishWarmUp();
                    StartTraining();
                    break;
                case CompAppIncomingActionType.EndCooldown:
                    FinishCoolDown();
                    EndRide();
                    break;

                case CompAppIncomingActionType.SetCameraModeAutoPanorama:
                    SetVideoControlMode(VideoControlMode.AutoPanorama);
                    break;
                case CompAppIncomingActionType.SetCameraModeFrontView:
                    SetVideoControlMode(VideoControlMode.Front);
                    break;
                case CompAppIncomingActionType.SetCameraModeRearView:
                    SetVideoControlMode(VideoControlMode.Rear);
                    break;
                case CompAppIncomingActionType.ToggleGui:
                    ToggleGui();
                    break;
                case CompAppIncomingActionType.TakeSnapshot:
                    TakeSnapshot();
                    break;
            }
        }

        /// <summary>
        /// A position change reuses the pin-drag action, so it is clamped and flagged like a drag,
        /// but only when pin dragging is allowed.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppChangePositionData>>.Handle(
            CompAppActionMessage<CompAppChangePositionData> message)
        {
            if (message.Action != CompAppIncomingActionType.ChangePosition)
            {
                return;
            }

            if (AltitudeChartController != null && AltitudeChartController.AllowPinDrag)
            {
                AltitudeChartController.MainRiderPositionChangedAction.Invoke(message.Data.Distance);
            }
        }

        /// <summary>
        /// Any state other than Connected makes the GUI visible again, so a GUI hidden from the
        /// companion app does not stay hidden after it disconnects.
        /// </summary>
        void IHandle<CompAppConnectionMessage>.Handle(CompAppConnectionMessage message)
        {
            if (message.Action != CompAppState.Connected)
            {
                ForceSetGuiVisible();
            }
        }

        /// <summary>
        /// Advances the main training and every view that follows it. Returns true only when long
        /// inactivity closed the screen, and false when there is no training or the frame completed
        /// normally.
        /// </summary>
        private bool UpdateTraining()
        {
            if (training == null)
            {
                return false;
            }

            if (CheckLongInactivityAndClose())
            {
                return true;
            }

            UpdateRealityLevel();
            UpdateDrafting();

            Training.Update();
            // The leader id is -1 when there is no group-ride leader. The last flag is true only
            // when a live segments controller exists and segments are disabled.
            updateResolver.Update(Training.MainRider.Id,
                GroupRideTraining?.Leader?.Id ?? -1,
                liveSegmentsController?.LiveSegmentsEnabled == false);

            CheckAndPerformAutoPause();

            var trainingTime = GetTrainingTime();
            Screen.SetTrainingTime(trainingTime);

            // With no leader, int.MinValue is passed, which matches no rider id.
            var leaderId = GroupRide?.LeaderId ?? InstantGroupRide?.VirtualLeaderSettings?.UserId ?? int.MinValue;
            AltitudeChartController.UpdateChart(Training.MainRider.Id, leaderId);
            DetailAltitudeChartController.UpdateChart(Training.MainRider);
            NearbyRidersController.UpdateList(Training.MainRider.Id, leaderId);
            // Statistics are computed only while the statistics view is displayed.
            if (StatisticsController.StatisticsDisplayed)
            {
                StatisticsController.UpdateStatistics(Training.MainRider);
            }

            UpdateSplits(trainingTime);

            // The video mode buttons appear only for AR 360 routes in video view mode.
            if (Training != null && Training.MainRider != null && arController != null && arController.AR360Version)
            {
                Screen.ShowVideoModeButtons = ViewMode == TrainingViewMode.Video;
            }
            else
            {
                Screen.ShowVideoModeButtons = false;
            }

            return false;
        }

        /// <summary>
        /// Tutorial ghost riders are added when the third instruction (index 2) appears, provided
        /// ghost riders exist.
        /// </summary>
        private void OnTutorialMessageShown(int index)
        {
            if (index == 2 && GhostRidersController != null)
            {
                GhostRidersController.AddTutorialRiders();
            }
        }

        /// <summary>
        /// When the moving checker reports long inactivity, the training is finished and the screen
        /// closed.
        /// </summary>
        private bool CheckLongInactivityAndClose()
        {
            if (!movingChecker.IsLongInactive)
            {
                return false;
            }

            FinishTraining();
            Close();
            return true;
        }

        protected override void CheckAndPerformAutoPause()
        {
            if (IsAutoPauseAllowed)
            {
                base.CheckAndPerformAutoPause();
            }
        }

        /// <summary>
        /// Copies the reality level from the remote settings on every frame, so changes made
        /// elsewhere apply during the ride.
        /// </summary>
        private void UpdateRealityLevel()
        {
            if (IsRealityLevelChangeAllowed)
            {
                Training.RealityLevel = userManager.GetRemoteSettings().RealityLevel;
            }
        }

        /// <summary>
        /// The exclusion list is rebuilt every frame so current Strava riders never count for
        /// drafting. Drafting is computed from the slope and speed only when an AR controller
        /// exists, and is reset otherwise. The indicator stays hidden while another notification is
        /// visible.
        /// </summary>
        private void UpdateDrafting()
        {
            Screen.DraftingIndicatorView.Active = DraftingEnabled;
            if (!DraftingEnabled)
            {
                return;
            }

            var draftingController = Training.MainRider.DraftingController;
            if (draftingController == null)
            {
                return;
            }

            draftingController.ExcludedRiderIds.Clear();
            foreach (var rider in Training.StravaRiders.Values)
            {
                draftingController.ExcludedRiderIds.Add(rider.Id);
            }

            if (arController != null)
            {
                var slope = Training.Route.GetSlope(Training.MainRider.RouteDistance);
                var speed = Training.MainRider.Speed;
                draftingController.Update(slope, speed, arController);
            }
            else
            {
                draftingController.Reset();
            }

            if (draftingController.IsDraftingActive)
            {
                if (!Screen.IsNotificationVisible)
                {
                    Screen.DraftingIndicatorView.Show(true);
                    Screen.DraftingIndicatorView.SetDraftingValue(draftingController, userSettings.DraftingDisplayUnit);
                }
            }
            else
            {
                Screen.DraftingIndicatorView.Hide(true);
            }

            Screen.DraftingIndicatorView.SetDraftingValue(draftingController, userSettings.DraftingDisplayUnit);
        }

        /// <summary>
        /// CurrentSplitIndex -1 means no split is current. The finish split is always shown; other
        /// splits are shown only when the user enabled split info, and the view is hidden again
        /// once no split is current.
        /// </summary>
        private void UpdateSplits(double trainingTime)
        {
            if (splitsChecker == null)
            {
                return;
            }

            splitsChecker.Update(Training.MainRider.RouteDistance);

            var splitIndex = splitsChecker.CurrentSplitIndex;
            if (splitIndex != -1)
            {
                if (userSettings.ShowSplitInfo || splitIndex == splitsChecker.FinishSplitIndex)
                {
                    Screen.ShowSplitsView();

                    if (SplitsController != null)
                    {
                        var split = splitsChecker.GetSplit(splitIndex);
                        var results = splitsChecker.GetSplitResults(splitIndex);
                        SplitsController.UpdateSplit(split, results, Training.MainRider, trainingTime, false, OnlineRaceMode);
                    }
                    return;
                }
            }

            if (!userSettings.ShowSplitInfo)
            {
                Screen.HideSplitsView();
            }
        }

        /// <summary>
        /// The main rider's gauge shows 100 minus the reality level, so a level of 30 shows 70. The
        /// leader-disconnected overlay appears when no leader is present and the leader has not
        /// finished.
        /// </summary>
        private void UpdateMagnetView()
        {
            Screen.MagnetView.Active = UseMagnetMode;
            if (!UseMagnetMode)
            {
                return;
            }

            var mainRider = GroupRideTraining.MainRider;
            var rideReality = GroupRideTraining.RideReality;

            Screen.MagnetView.UpdateMainRider(rideReality.TimeGap, 100 - rideReality.RealityLevel);
            Screen.MagnetView.ShowLeaderDisconnectedOverlay(GroupRideTraining.Leader == null &&
                                                            !GroupRideTraining.LeaderFinished);

            if (Screen.MagnetView is DetailMagnetView magnetView)
            {
                var otherRiders = emptyRouteRidersList;

                // The list of other riders stays empty for instant group rides and while no leader
                // is present.
                if (!InstantGroupRideMode && GroupRideTraining.Leader != null)
                {
                    // detail magnet view needs leader as well as other riders
                    // so other riders filtered the same way airo magnet view filters them
                    otherRiders = GroupRideTraining.AllRiders
                        // in instant group ride leader does not exist
                        .Where(r =>
                        {
                            return r.UserId != GroupRideTraining.Leader.UserId &&
                                   r.UserId != GroupRideTraining.MainRider.UserId;
                        })
                        .ToList();
                }

                magnetView.UpdateOtherRiders(otherRiders, rideReality.TimeGap, mainRider.RouteDistance,
                    GroupRideTraining?.LeaderRouteDistance() ?? 0);
            }
        }

        /// <summary>
        /// A started countdown (countDown is no longer the sentinel) ends the warm-up
        /// automatically. Otherwise the warm-up advances and its power, heart rate and time go to
        /// the warm-up dialog.
        /// </summary>
        private void UpdateWarmup()
        {
            if (warmUp == null)
            {
                return;
            }

            if (countDown != float.MinValue)
            {
                FinishWarmUp();
                return;
            }

            warmUp.Update();

            double power = warmUp.MainRider.GetCurrentValue(SydenorAttribute.Power);
            double hr = warmUp.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);
            double time = warmUp.Time;
            Screen.SetWarmUpData(power, hr, time);
        }

        /// <summary>
        /// Advances the cool-down and shows its power, heart rate and time; nothing happens when no
        /// cool-down is active.
        /// </summary>
        private void UpdateCooldown()
        {
            if (coolDown == null)
            {
                return;
            }

            coolDown.Update();

            double power = coolDown.MainRider.GetCurrentValue(SydenorAttribute.Power);
            double hr = coolDown.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);
            Screen.SetCoolDownData(power, hr, coolDown.Time);
        }

        /// <summary>
        /// Each drag stores a new timestamp, so video updates stay off until 0.5 s pass with no
        /// further drag. The AR auto camera switch counter advances only while an unpaused training
        /// is in progress and the rider has speed.
        /// </summary>
        private void UpdateVideoPlayerControl()
        {
            if (lastDistanceChanged != DateTime.MinValue)
            {
                if (DateTime.UtcNow.Subtract(lastDistanceChanged).TotalSeconds > 0.5)
                {
                    if (video != null)
                    {
                        video.VideoPlayerControl.AllowUpdate = true;
                    }

                    lastDistanceChanged = DateTime.MinValue;
                }
            }

            if (arController != null && arController.AR360Version)
            {
                if (userSettings.AutoCameraModeSwitch && training != null && training.InProgress && !training.IsPaused && Training.MainRider.Speed > 0)
                {
                    arController.UpdateAutoCameraModeSwitchCounter(Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Adds each frame's duration to powerAvailableTime whenever the main rider has a power
        /// value, which is not NaN; GetPowerAvailableRatio divides by this.
        /// </summary>
        protected override void UpdateTelemetry()
        {
            base.UpdateTelemetry();

            if (!double.IsNaN(Training.MainRider.GetCurrentValue(SydenorAttribute.Power)))
            {
                powerAvailableTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// The progress panel follows the first active segment. It is hidden when no segment is
        /// active or segments are disabled, and it is not opened over another notification.
        /// </summary>
        protected override void UpdateLiveSegments()
        {
            base.UpdateLiveSegments();

            if (liveSegmentsController == null)
            {
                return;
            }

            var activeSegment = liveSegmentsController.FirstActiveSegment;
            if (activeSegment?.Segment == null || !liveSegmentsController.LiveSegmentsEnabled)
            {
                Screen.HideLiveSegmentProgressView(animated: true);
                return;
            }

            if ((Screen.LiveSegmentProgressView == null
                || !Screen.LiveSegmentProgressView.Active)
                && !Screen.IsNotificationVisible)
            {
                Screen.ShowLiveSegmentProgressView(activeSegment.SegmentName, true);
            }

            Screen.UpdateLiveSegmentProgressView(activeSegment, unitSystem);
        }

        /// <summary>
        /// Marks the ride as not cancelled and stores full progress. A group ride then finishes and
        /// cools down. A race or time trial finishes, shows a result ranked from the local finish
        /// split results and starts the cool-down. Any other mode pauses, which leads to Ride Next
        /// or closing through DoPauseTraining.
        /// </summary>
        private void MainRider_FinishLineCrossed(IRouteRider rider)
        {
            trainingAnalytics.SetCancelledByUser(false);
            UpdateRouteProgressFinished();
            if (GroupRideMode)
            {
                FinishGroupRide();
            }
            else if (IsRaceOrTimeTrialMode)
            {
                FinishTraining();

                if (splitsChecker != null)
                {
                    var trainingTime = GetTrainingTime();
                    var position = SplitsHelper.GetSplitRank(trainingTime, splitsChecker.FinishSplitResults, OnlineRaceMode);
                    var result = CreateUserResult(Training.MainRider, trainingTime, position);
                    ShowResultsDialog(splitsChecker.FinishSplitResults, result);
                }

                StartCoolDown();
            }
            else
            {
                PauseTraining();

                // hide find rider view (rider jumps to the top of the list)
                if (Screen.FindRiderView != null && Screen.FindRiderView.Active)
                {
                    Screen.FindRiderView.Active = false;
                }
            }
        }

        /// <summary>
        /// Hides the magnet view once the group ride has moved to its cool-down.
        /// </summary>
        private void FinishGroupRide()
        {
            FinishTraining();
            StartCoolDown();
            Screen.MagnetView.Active = false;
        }

        /// <summary>
        /// In event mode the countdown follows server time: idle animations lock below 45 s, the
        /// event dialog updates above 7 s, and from 7 s down countDown equals the time to start
        /// (6.4 s left gives 6.4). Otherwise countDown drops by the frame time only while it is
        /// positive and the screen is on top, so the float.MinValue sentinel keeps it idle until
        /// InitRaceCountdown sets 7.
        /// </summary>
        private void UpdateCountDown()
        {
            if (!training.IsPrepared)
            {
                return;
            }

            if (EventMode)
            {
                var timeToStart = (float)SecondsToStart;

                if (arController != null)
                {
                    if (timeToStart < 45)
                    {
                        arController.LockIdleAnimations = true;
                    }
                }

                if (timeToStart > CountDownTimeSeconds)
                {
                    Screen.UpdateEventStartCountdownDialog(timeToStart);
                    return;
                }

                Screen.HideOnlineRaceCountdownDialog();
                countDown = timeToStart;
            }
            else
            {
                if (countDown <= 0 || !screen.IsOnTop)
                {
                    return;
                }

                countDown -= Time.deltaTime;
            }

            // In event mode the countdown overlay waits for network data, like the start itself.
            if ((EventMode && networkController.DataReceived) || !EventMode)
            {
                Screen.ShowCountDown(countDown, CountDownTimeSeconds);
            }

            if (countDown <= 0)
            {
                StartTrainingInternal();
            }

            if (signalRAppStateProvider != null)
            {
                signalRAppStateProvider.SetCountdown(countDown);
            }
        }

        /// <summary>
        /// Flips the canvas and reports the new state to the SignalR app state.
        /// </summary>
        private void ToggleGui()
        {
            var canvas = Screen.GetComponent<Canvas>();
            var guiEnabled = canvas.enabled = !canvas.enabled;
            signalRAppStateProvider?.SetGuiState(guiEnabled);
        }

        /// <summary>
        /// Numbers snapshot files from 001: the first is snapshot_001.jpg. PadLeft does not
        /// shorten, so the 1000th is snapshot_1000.jpg.
        /// </summary>
        private int snapshotCounter = 0;

        /// <summary>
        /// Snapshots need the AR controller. Each one stores the screenshot with the session id and
        /// the training time, and the session snapshots are uploaded with the activity on the Ride
        /// Next path.
        /// </summary>
        private void TakeSnapshot()
        {
            if (arController != null)
            {
                var imageShot = screenshotMaker.TakeScreenshot(arController);
                var fileName = $"snapshot_{(++snapshotCounter).ToString().PadLeft(3, '0')}.jpg";
                var snap = new SessionSnapshotImage(fileName, imageShot, settings.SessionId.ToString(), Training.Time);
                bte.PublishSnapshotForSession(snap);
            }
        }

        private void ForceSetGuiVisible()
        {
            Screen.GetComponent<Canvas>().enabled = true;
            signalRAppStateProvider?.SetGuiState(true);
        }

        /// <summary>
        /// Builds a finish result for a rider from a time in seconds and a precomputed position,
        /// then fills in the rider details.
        /// </summary>
        private static UserSplitResultData CreateUserResult(IRider rider, double time, int position)
        {
            return new UserSplitResultData
            {
                UserId = rider.UserId,
                Time = TimeSpan.FromSeconds(time),
                Position = position,
            }.UpdateRiderInfo(rider);
        }

        private float startTime;

        private float powerAvailableTime;

        /// <summary>
        /// Event trainings use event time, other trainings their own time, and the result is 0 when
        /// no training exists.
        /// </summary>
        private double GetTrainingTime()
        {
            return training is EventTraining eventTraining ? eventTraining.EventTime : training?.Time ?? 0;
        }

        /// <summary>
        /// Adds the user's result to a copy of the list when missing and keeps the five fastest.
        /// With eight results and the user seventh, for example, the user appears only as the
        /// separate user result.
        /// </summary>
        private void ShowResultsDialog(List<UserSplitResultData> allResults, UserSplitResultData userResult)
        {
            var topResults = allResults == null ? new List<UserSplitResultData>() : new List<UserSplitResultData>(allResults);

            if (!topResults.Exists(result => result.UserId == userResult.UserId))
            {
                topResults.Add(userResult);
            }

            topResults = topResults.OrderBy(r => r.Time).Take(5).ToList();

            signalRAppStateProvider.SetEventResult(topResults, userResult);

            Screen.ShowResultsDialog(topResults, userResult);
        }

        /// <summary>
        /// The base class uses this to tell whether a warm-up or cool-down is active.
        /// </summary>
        protected override bool WarmUpOrCoolDownActive()
        {
            return InWarmup || InCooldown;
        }
    }
    
}
