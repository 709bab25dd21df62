/*
 * Runs a Unity training screen from setup to teardown, leaving derived screens to fill in abstract
 * and virtual hooks. Awake resolves services from the IoC container, and Initialize then stores
 * the settings, pauses other video downloads and builds the training, analytics, live segments,
 * moving checker, video, AR, riders and quality adaptation in a fixed order. On every frame,
 * Update records the ride-screen load time once, advances the frame counter, polls the moving
 * checker, and refreshes career points, riders, live segments and telemetry. It then polls
 * readiness and reports Success, Cancel or Timeout through the prepareFinished callback. Start,
 * pause, resume and finish requests pass through public wrappers that check the training before
 * calling overridable Do hooks. Message handlers turn settings, video-quality, career and
 * live-segment messages into notifications, coroutines or video changes, and Close destroys the
 * video and AR objects and resumes the downloads paused at start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Monitoring;
using Sydenor.Backend.Training.Quality;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.RemoteAnalytics.Basic;
using Sydenor.UI.Training.Notifications;
using Sydenor.UI.Training.Notifications.Basic;
using Sydenor.UI.Training.Notifications.LiveSegment;
using Sydenor.Utils;
using PeldaRia.Utils;
using UnityEngine;
using TimeSpan = System.TimeSpan;
using VideoSource = Sydenor.UI.Video.VideoSource;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Each explicit IHandle implementation below forwards its message to a virtual or private
    /// handler, so derived screens change message behaviour by overriding those handlers.
    /// </summary>
    public abstract class BaseTrainingScreenController : AppScreenController,
        IHandle<UserSettingsChangedMessage>,
        IHandle<VideoQualityChangedMessage>,
        IHandle<Backend.Career.Session.CareerLevelChangedMessage>,
        IHandle<Backend.Career.Achievements.CareerAchievementCompletedMessage>,
        IHandle<LiveSegment.LiveSegmentFinishedMessage>,
        IHandle<LiveSegment.LiveSegmentReadyMessage>
    {
        /// <summary>
        /// Set together with autoResume when CheckAndPerformAutoPause pauses a rider who stopped
        /// moving, and while it is true that method does not pause again. ResumeTraining clears
        /// autoResume but leaves autoPaused as it is.
        /// </summary>
        protected bool autoPaused;
        protected bool autoResume;

        /// <summary>
        /// Start point for the ride-screen loading duration measured in Update.
        /// SetDashboardLoadingTimestamps sets it to the dashboard end time; if Update measures
        /// before that call, it is still Zero and the duration equals Clock.Now itself.
        /// </summary>
        private TimeSpan screenLoadingStartTimeStamp = TimeSpan.Zero;

        /// <summary>
        /// Once set, Update stops measuring, so the ride-screen loading duration is sent to
        /// analytics at most once per screen.
        /// </summary>
        private bool videoLoadingTimeSet = false;

        /// <summary>
        /// Starts at -1 so that the first Update increment makes it 0; the count is passed to
        /// frame-rate monitoring on every frame.
        /// </summary>
        protected long frameCounter = -1;
        /// <summary>
        /// Both limits are in seconds and are compared with Clock.SecondsSince on the matching
        /// start timestamp in CheckPreparedTimeout.
        /// </summary>
        private const float PrepareVideoTimeout = 40;
        private const float PrepareARTimeout = 40;

        /// <summary>
        /// These are delays in seconds for the level-up coroutine. With a 2-second animation, the
        /// notification appears 3 + 2 + 1 = 6 seconds after the message arrives.
        /// </summary>
        private const float LevelUpNotificationDelay = 1;
        private const float LiveSegmentsNotificationDelay = 1;
        private const float LevelUpAnimationDelay = 3;

        protected BaseTrainingScreen screen;

        private AppSettingsManager appSettingsManager;

        protected IUserManager userManager;
        protected TrainingManager trainingManager;
        private IVideoPlayerUsedEventDataCollector videoPlayerUsedEventDataCollector;
        protected RouteVideoManager routeVideoManager;
        protected CareerManager careerManager;
        private Video.IVideoPlayerFactory playerFactory;

        protected TrainingScreenSettings settings;
        protected ITraining training;
        protected Video.RouteVideo video;
        protected AR.TrainingARController arController;
        protected UserSettingsDataRemote userSettings;
        protected PeldaRia.Trajectories.Trajectory trajectory;
        protected RidersUpdateResolver updateResolver;
        protected MovingChecker movingChecker;
        protected TrainingPlaybackHelper playbackHelper;
        protected ITrainingAnalytics trainingAnalytics;

        protected TrainingPerformanceAnalytics trainingPerformanceAnalytics;
        protected ISignalRAppStateProvider signalRAppStateProvider;
        protected Backend.Activity.ISessionSnapshotManager bte;
        protected LiveSegmentAnalytics liveSegmentAnalytics;
        protected Backend.TrialChallenge.ITrialChallengeManager trialChallengeManager;
        protected IAnalyticEventManager analyticEventManager;
        protected TrainingAnalyticsFpsCounter analyticsFpsCounter;
        protected ScreenshotMaker screenshotMaker;

        protected GhostRiders.BaseGhostRidersController ghostRidersController;
        protected TestRiders.BaseTestRidersController testRidersController;
        protected LiveSegment.LiveSegmentsController liveSegmentsController;

        private TrainingFrameRateMonitoring trainingFrameRateMonitoring;

        /// <summary>
        /// A HashSet, so passing the same session to AddCareerSession twice counts it only once in
        /// the career point sums.
        /// </summary>
        protected readonly HashSet<Backend.Career.Session.CareerTrainingSession> trainingCareerSessions = new HashSet<Backend.Career.Session.CareerTrainingSession>();
        /// <summary>
        /// -1 differs from any non-negative rounded value, so the first UpdateCareerPoints call
        /// always pushes the points to the screen.
        /// </summary>
        private int lastCareerPoints = -1;

        #region Abstract

        /// <summary>
        /// Checked on every frame in Update, and it decides whether UpdateCareerPoints runs at all.
        /// </summary>
        protected abstract bool AllowsCareerPointsUpdate { get; }

        public abstract void ShowMenu();

        protected abstract void InitTraining();
        protected abstract void CreateActivityAndShowDetailScreen();
        protected abstract void InitMovingChecker();
        protected abstract void InitGhostRidersController();
        protected abstract void InitTestRidersController();
        protected abstract void InitLiveSegmentsController();
        protected abstract void OnMovingChanged(bool moving);

        #endregion

        /// <summary>
        /// Set only by UpdatePrepared and never reset in this class, so OnPrepared and the Success
        /// callback run at most once.
        /// </summary>
        public bool IsPrepared { get; private set; } = false;
        public bool VideoAvailable => RouteData?.RouteInfo?.HasVideo == true;

        protected virtual bool AllowsTrainingAutoStart => false;

        /// <summary>
        /// Used by OnPrepared as the first auto-start attempt delay; later attempts follow at
        /// 1-second intervals.
        /// </summary>
        protected TimeSpan TryAutoStartDelay => TimeSpan.FromSeconds(3);

        private static readonly NLog.ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();

        /// <summary>
        /// Holds the download ids returned by PauseAllVideoDownloads in Initialize, so that Close
        /// resumes exactly those downloads.
        /// </summary>
        private List<int> pausedVideoDownloads;
        /// <summary>
        /// Both timestamps stay null until InitVideo or InitAR gets far enough to set them, and a
        /// null timestamp never triggers a timeout. The stream fallback in UpdatePrepared resets
        /// the video timestamp.
        /// </summary>
        private TimeSpan? startInitVideoTimestamp;
        private TimeSpan? startInitARTimestamp;
        /// <summary>
        /// Makes the 20-second downloaded-file fallback in UpdatePrepared run at most once.
        /// </summary>
        private bool downloadedVideoFailCheckDone;

        /// <summary>
        /// Each flag lets its result reach prepareFinished only once. Polling goes on afterwards,
        /// so Success can still be reported after Cancel or Timeout.
        /// </summary>
        private bool isPrepareCancelled;
        private bool isPrepareTimedOut;
        private CancellationToken prepareCancellationToken;
        private Action<TrainingPreparedResult> prepareFinished;

        public TrainingNotificationViewController NotificationController { get; set; }

        protected global::PeldaRia.AR.ARData ArData => settings?.ArData;
        protected Backend.Route.Detail.RouteDetailData RouteData => settings?.Route;

        public (Texture2D, Backend.Career.Session.CareerLevelChange) LevelUpScreenshot { get; set; }

        /// <summary>
        /// Sums over all collected sessions. For example, two sessions with 10.4 and 5.3 points
        /// give 15.7; with no sessions the result is 0.
        /// </summary>
        protected double CareerPoints => trainingCareerSessions.Count > 0 ? trainingCareerSessions.Sum(s => s.CareerPoints) : 0;
        protected double CareerPointsPedalling => trainingCareerSessions.Count > 0 ? trainingCareerSessions.Sum(s => s.PedallingPoints) : 0;
        protected double CareerPointsAchievements => trainingCareerSessions.Count > 0 ? trainingCareerSessions.Sum(s => s.AchievementsPoints) : 0;

        protected int RoundedCareerPoints => Backend.Career.CareerHelper.RoundCareerPoints(CareerPoints);
        protected int RoundedCareerPointsPedalling => Backend.Career.CareerHelper.RoundCareerPoints(CareerPointsPedalling);
        protected int RoundedCareerPointsAchievements => Backend.Career.CareerHelper.RoundCareerPoints(CareerPointsAchievements);

        private global::PeldaRia.Utils.Units.UnitSystem UnitSystem => userManager.GetUser().UnitSystem;


        /// <summary>
        /// Both checks are false while their object does not exist, so CheckPrepared waits unless
        /// the matching data is absent.
        /// </summary>
        private bool IsVideoPrepared => video != null && video.Prepared;
        private bool IsARPrepared => arController != null && arController.IsPrepared;

        public Backend.LiveSegment.Model.LiveSegmentConnectionType StravaConnectionType { get; protected set; }
        /// <summary>
        /// Reads settings directly, so it can only be used after Initialize.
        /// </summary>
        public bool StravaSegmentsAllowed => settings.LiveSegments != null;
        public global::PeldaRia.Utils.LagMeasurer LagMeasurer => trainingFrameRateMonitoring?.LagMeasurer;
        /// <summary>
        /// Without a training this is false, and UpdateTelemetry then keeps the analytics FPS
        /// counter paused.
        /// </summary>
        protected virtual bool ShouldUpdateAnalyticsFpsCounter => training?.IsRunning ?? false;

        /// <summary>
        /// Resolves the shared services that Initialize and the per-frame updates rely on. The
        /// frame-rate monitor is created here with the Unity clock, so it exists before any video
        /// is set up.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            screen = this.GetScreen<BaseTrainingScreen>();

            appSettingsManager = IoC.Get<AppSettingsManager>();
            userManager = IoC.Get<IUserManager>();
            trainingManager = IoC.Get<TrainingManager>();

            routeVideoManager = IoC.Get<RouteVideoManager>();
            careerManager = IoC.Get<CareerManager>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            playerFactory = IoC.Get<Video.IVideoPlayerFactory>();

            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            bte = IoC.Get<Backend.Activity.ISessionSnapshotManager>();

            videoPlayerUsedEventDataCollector = new BasicVideoPlayerUsedEventDataCollector(analyticEventManager);
            trialChallengeManager = IoC.Get<Backend.TrialChallenge.ITrialChallengeManager>();
            trainingFrameRateMonitoring = new TrainingFrameRateMonitoring(analyticEventManager, global::PeldaRia.Utils.Clocks.UnityClock.ClockInstance);
        }

        /// <summary>
        /// Order matters here. The trajectory and updateResolver must exist before InitAR, and live
        /// segments must exist before InitAR passes their segments on. Video comes before AR
        /// because InitAR needs the video. Quality adaptation comes last because it receives the AR
        /// controller, which may be null.
        /// </summary>
        public virtual void Initialize(TrainingScreenSettings settings, CancellationToken ct, Action<TrainingPreparedResult> prepareFinished)
        {
            this.settings = settings;
            prepareCancellationToken = ct;
            this.prepareFinished = prepareFinished;

            userSettings = userManager.GetRemoteSettings();
            trajectory = Backend.Route.RouteUtils.TrajectoryForRoute(settings.Route);

            updateResolver = new RidersUpdateResolver(settings.Route.RouteInfo.Length);

            // Other route video downloads are paused for the whole screen lifetime, and Close
            // resumes them.
            PauseVideoDownloads();
            InitTraining();
            InitAnalytics();
            InitLiveSegmentsController();
            InitMovingChecker();
            InitVideo();
            InitAR();
            InitGhostRidersController();
            InitTestRidersController();
            InitDynamicQualityAdaptation();
            screenshotMaker = gameObject.AddComponent<ScreenshotMaker>();
        }

        /// <summary>
        /// Destroys the video and AR objects, resumes the paused downloads, pops the screen stack
        /// back to this screen when a ScreensController exists, and then closes the screen.
        /// </summary>
        public virtual void Close()
        {
            if (video != null)
                Destroy(video.gameObject);

            if (arController != null)
                Destroy(arController.gameObject);
            ResumeVideoDownloads();
            if (ScreensController != null)
                ScreensController.PopTo(screen);
            screen.Close();
        }

        /// <summary>
        /// Does nothing when no notification view controller has been assigned. Basic notifications
        /// are always queued with duplicates allowed.
        /// </summary>
        public void AddBasicNotification(string text, string title = null, string url = null, Color? titleColor = null)
        {
            if (NotificationController == null)
                return;

            var note = new BasicNotificationData
            {
                Text = text,
                Title = title,
                Url = url,
                TitleColor = titleColor
            };

            NotificationController.AddNotification(note, true);
        }

        /// <summary>
        /// When delayed, the coroutine reads StravaConnectionType only after the wait, so a
        /// connection change during that second affects which notifications appear. The
        /// early-return checks happen only before the delay.
        /// </summary>
        public void TriggerLiveSegmentFinishedNotifications(LiveSegment.LiveSegmentResult segmentResult, bool shouldDelay = false)
        {
            if (NotificationController == null || segmentResult == null || liveSegmentsController == null || !liveSegmentsController.LiveSegmentsEnabled)
                return;

            if (shouldDelay)
            {
                IEnumerator WaitFinish()
                {
                    yield return new WaitForSeconds(LiveSegmentsNotificationDelay);
                    TriggerLiveSegmentTimesNotification(segmentResult, StravaConnectionType);
                    TriggerLiveSegmentOvercomeNotification(segmentResult, StravaConnectionType);
                }

                StartCoroutine(WaitFinish());
            }
            else {

                TriggerLiveSegmentTimesNotification(segmentResult, StravaConnectionType);
                TriggerLiveSegmentOvercomeNotification(segmentResult, StravaConnectionType);
            }
        }

        /// <summary>
        /// Nothing is shown when the connection type is None or Error. Length and ascent are
        /// formatted in the current user's unit system.
        /// </summary>
        public void TriggerLiveSegmentReadyNotification(Backend.LiveSegment.Model.LiveSegmentItem segmentData, bool allowDuplicates = false)
        {
            if (NotificationController == null || segmentData == null)
                return;

            if (StravaConnectionType == Backend.LiveSegment.Model.LiveSegmentConnectionType.None ||StravaConnectionType == Backend.LiveSegment.Model.LiveSegmentConnectionType.Error)
                return;

            var note = new LiveSegmentIntroductionNotificationData
            {
                Name = segmentData.Name,
                Length = Utils.Units.FormatDistance(segmentData.Length, UnitSystem),
                Ascent = Utils.Units.FormatClimb(segmentData.Ascent, UnitSystem)

            };

            NotificationController.AddNotification(note, allowDuplicates);
        }

        /// <summary>
        /// The dashboard end time becomes the start point for the ride-screen duration in Update.
        /// For example, a start at 10s and an end at 12.5s report 2.5 seconds. trainingAnalytics
        /// must already exist, so call this after Initialize.
        /// </summary>
        public void SetDashboardLoadingTimestamps(TimeSpan dashboardLoadingStartTimestamp, TimeSpan dashboardLoadingEndTimestamp)
        {
            screenLoadingStartTimeStamp = dashboardLoadingEndTimestamp;

            var dashboardInitDuration = dashboardLoadingEndTimestamp.Subtract(dashboardLoadingStartTimestamp);
            log.Info($"training screen initialization -> dashboardInitDuration: {dashboardInitDuration}");

            trainingAnalytics.SetDashboardLoadingDuration(dashboardInitDuration.TotalSeconds);
        }

        /// <summary>
        /// Runs once per frame. The ride-screen duration is recorded once the video is prepared, or
        /// on the first frame when there is no video. If the dashboard ended at 12.5s and the video
        /// is prepared at 20s, 7.5 seconds is reported.
        /// </summary>
        protected virtual void Update()
        {
            if (!videoLoadingTimeSet)
            {
                if ((video != null && video.Prepared) || video == null)
                {
                    var videoVideoLoadingDuration = global::PeldaRia.Utils.Clocks.Clock.Now.Subtract(screenLoadingStartTimeStamp);
                    log.Info($"training screen initialization info saved -> rideScreenInitDuration:{videoVideoLoadingDuration} ");

                    trainingAnalytics.SetRideScreenLoadingDuration(videoVideoLoadingDuration.TotalSeconds);
                    videoLoadingTimeSet = true;
                }
            }

            frameCounter++;

            // Polling the moving checker here feeds auto-pause and auto-start. It stays null until
            // a derived InitMovingChecker sets it.
            movingChecker?.CheckActivity();

            if (AllowsCareerPointsUpdate)
                UpdateCareerPoints();

            UpdateGhostRiders();
            UpdateTestRiders();
            UpdateLiveSegments();
            UpdateTelemetry();
            // Readiness is checked last, after this frame's updates have run.
            UpdatePrepared();
        }

        /// <summary>
        /// The stream URL uses the saved quality, or 720 when it is 0 or negative. HLS is preferred
        /// when the route has an HLS URL and the player is a SydenorVideoPlayer. Otherwise the
        /// progressive URL for that quality is used, and it may be null if the route has no such
        /// rendition.
        /// </summary>
        private void SetupVideoStreamUrl(AppSettingsData appSettingsData, out int quality)
        {

            quality = appSettingsData.VideoQuality;
            if (quality <= 0)
                quality = 720;
            var hlsVideoUrlString = routeVideoManager.RouteHLSVideoManager.GetRouteHlsFileUrl(settings.Route.RouteInfo.Id);
            var videoUrlString = Backend.Route.RouteUtils.GetVideoForQuality(settings.Route.RouteInfo, quality)?.Url;
            // The cast yields null for any other player type, which sends playback down the
            // progressive URL path.
            var hlsVideoPlayer = video.VideoPlayer as global::PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer;
            if (!string.IsNullOrEmpty(hlsVideoUrlString) && hlsVideoPlayer != null)
            {
                // The HLS player gets automatic quality control, with the chosen quality passed as
                // its preferred quality.
                hlsVideoPlayer.AutoQualityControlEnabled = true;
                hlsVideoPlayer.PreferedVideoQuality = quality;
                // During InitVideo the AR controller does not exist yet, so the frame-count
                // argument is 0 there; InitAR sets StreamFrameCount later.
                video.SetVideoUrl(hlsVideoUrlString, VideoSource.Stream, arController != null ? arController.Route.CameraPositions.Length : 0);
                log.Info($"Setup video player wih HLS support videourl: {hlsVideoUrlString} quality: {quality}");
            }
            else
            {
                video.SetVideoUrl(videoUrlString, VideoSource.Stream, arController != null ? arController.Route.CameraPositions.Length : 0);
                log.Info($"Setup video player videourl: {videoUrlString} quality: {quality}");
            }
        }

        /// <summary>
        /// Returns without a video object when the route has no video, which makes InitAR skip and
        /// CheckVideoPrepared pass. A downloaded file takes priority over streaming.
        /// </summary>
        protected virtual void InitVideo()
        {
            if (!VideoAvailable)
                return;

            startInitVideoTimestamp = global::PeldaRia.Utils.Clocks.Clock.Now;
            var videoGameObject = new GameObject("Video");
            videoGameObject.layer = 9;

            // AutoVideoQuality is switched on both in the loaded copy and in the saved settings,
            // and the save callback changes only that flag.
            var appSettingsData = appSettingsManager.Load();
            if (!appSettingsData.AutoVideoQuality)
            {
                appSettingsData.AutoVideoQuality = true;
                appSettingsManager.Save(s => s.AutoVideoQuality = true);
            }
            video = videoGameObject.AddComponent<Video.RouteVideo>();
            video.SetVideoPoints(settings.Route.VideoPoints);
            // The downloaded/streamed choice is recorded on the frame-rate monitor and in the
            // analytics event sent below.
            var fileContains = routeVideoManager.ContainsVideoFile(settings.Route.Id);
            var qualityDownCounterLimiter = 0;
            trainingFrameRateMonitoring.VideoIsDownloaded = fileContains;
            if (fileContains)
            {
                var videoFile = routeVideoManager.GetVideoInfo(settings.Route.Id);
                var playFilePath = routeVideoManager.GetVideoFilePath(settings.Route.Id);
                video.SetVideoUrl(playFilePath, VideoSource.File, arController != null ? arController.Route.CameraPositions.Length : 0);
                // qualityDownCounterLimiter ends up holding the quality in use: the file's quality
                // for downloads, or the stream quality chosen by SetupVideoStreamUrl. This is the
                // value reported to analytics.
                qualityDownCounterLimiter = videoFile.Quality;
                log.Info($"Setup video player videourl: {playFilePath} quality: {videoFile.Quality}");
            }
            else
            {
                SetupVideoStreamUrl(appSettingsData, out qualityDownCounterLimiter);
            }

            var preference = userManager.GetRemoteSettings().VideoPlayerPreference;
            var type = playerFactory.ResolvePlayerPreference(preference);

            // The player-used event is sent asynchronously through AsyncCall, without waiting for
            // it here.
            videoPlayerUsedEventDataCollector.WithRoutId(settings.Route.Id)
                                                .WithVideoQuality(qualityDownCounterLimiter)
                                                .WithPlayerPreferences(preference)
                                                .WithVideoPlayerType(type)
                                                .WithDownloadedVideo(fileContains)
                                                .SendAsync().AsyncCall();
        }

        /// <summary>
        /// Skips when there is no video or no AR data. Any exception during setup is logged and the
        /// partly built AR object destroyed, so the exception does not propagate out of Initialize.
        /// </summary>
        protected virtual void InitAR()
        {
            if (video == null || settings.ArData == null)
                return;
            try
            {
                var arGameObject = new GameObject("AR");
                arGameObject.layer = 9;

                startInitARTimestamp = global::PeldaRia.Utils.Clocks.Clock.Now;

                arController = arGameObject.AddComponent<AR.TrainingARController>();
                // Links AR to the video, the route trajectory and the route from GetArRouteFunc.
                // The update resolver and rider settings come from state prepared earlier in
                // Initialize.
                arController.Initialize(video, settings.ArData, trajectory, settings.GetArRouteFunc.Invoke());
                arController.SetUpdateResolver(updateResolver);
                arController.AllowPanorama = userManager.GetRemoteSettings().AllowPanorama;
                arController.RiderCameraDistance = userManager.GetRemoteSettings().RiderCameraDistance;
                arController.PowerUnit = userManager.GetRemoteSettings().PowerUnit;
                arController.SetLiveSegments(liveSegmentsController?.Segments?.ToList());
                arController.Pause();

                if (video != null)
                {
                    // Now that the AR route is known, the player's stream frame count is set to
                    // the number of camera positions, replacing the 0 passed during InitVideo.
                    video.VideoPlayer.StreamFrameCount = arController.Route != null ? arController.Route.CameraPositions.Length : 0;
                    log.Debug("abc: Set StreamFrameCount:" + (arController.Route != null ? arController.Route.CameraPositions.Length : 0));
                }
            }
            catch (Exception e)
            {
                if (arController != null)
                    Destroy(arController.gameObject);

                log.Error(e, "Loading asset file failed: " + e.Message);
            }

        }

        /// <summary>
        /// Passes the current Unity frame count to analytics. It marks an event re-enter when the
        /// current user is already listed as a Running racer; without event data the check is
        /// false.
        /// </summary>
        protected virtual void InitTrainingAnalytics()
        {
            trainingAnalytics = new TrainingAnalytics(analyticEventManager, Time.frameCount);
            trainingAnalytics.SetAutoPauseEnabled(userSettings.RouteAutoPause);
            if (settings.EventData?.Racers.Exists(x => x.UserId == userManager.GetUser().Id && x.Status == Sydenor.Backend.Event.EventRiderStatus.Running) ?? false)
                trainingAnalytics.SetEventReenter();
        }

        protected virtual void InitTrainingPerformanceAnalytics()
        {
            trainingPerformanceAnalytics = new TrainingPerformanceAnalytics(analyticEventManager);
        }

        /// <summary>
        /// Runs through InvokeRepeating. The repetition is cancelled only when training is not
        /// prepared; while the rider is moving, each repeat calls StartTraining.
        /// </summary>
        private void TryAutoStartTraining()
        {
            if (training == null)
                return;

            if (!training.IsPrepared)
            {
                // CancelInvoke and InvokeRepeating find the method by this string, so renaming
                // TryAutoStartTraining stops both from working.
                CancelInvoke("TryAutoStartTraining");
                return;
            }

            if (movingChecker == null || !movingChecker.IsActive)
                return;

            StartTraining();
        }

        /// <summary>
        /// The frame-rate check is told whether another screen covers this one (IsOnTop false). The
        /// FPS counter is paused whenever ShouldUpdateAnalyticsFpsCounter is false.
        /// </summary>
        protected virtual void UpdateTelemetry()
        {
            if (video != null)
                trainingFrameRateMonitoring.CheckFrameRate(frameCounter, video, !screen.IsOnTop);

            if (analyticsFpsCounter != null)
                analyticsFpsCounter.IsPaused = !ShouldUpdateAnalyticsFpsCounter;
        }

        protected virtual bool CheckPrepared()
        {
            return CheckVideoPrepared() && CheckARPrepared();
        }

        /// <summary>
        /// Passes when the route has no video at all or the video object reports Prepared.
        /// CheckARPrepared follows the same pattern with the AR data and controller.
        /// </summary>
        protected bool CheckVideoPrepared()
        {
            return !VideoAvailable || IsVideoPrepared;
        }

        protected bool CheckARPrepared()
        {
            return ArData == null || IsARPrepared;
        }

        /// <summary>
        /// The video and AR timers are independent. For example, video started at 100s gives true
        /// at 141s, since 41 &gt; 40.
        /// </summary>
        protected virtual bool CheckPreparedTimeout()
        {
            if (startInitVideoTimestamp.HasValue && global::PeldaRia.Utils.Clocks.Clock.SecondsSince(startInitVideoTimestamp.Value) > PrepareVideoTimeout)
                return true;

            if (startInitARTimestamp.HasValue && global::PeldaRia.Utils.Clocks.Clock.SecondsSince(startInitARTimestamp.Value) > PrepareARTimeout)
                return true;

            return false;
        }

        /// <summary>
        /// Auto-start tries begin 3 seconds after preparation and repeat every second, only for
        /// subclasses that enable AllowsTrainingAutoStart.
        /// </summary>
        protected virtual void OnPrepared()
        {
            if (AllowsTrainingAutoStart)
                InvokeRepeating("TryAutoStartTraining", (float)TryAutoStartDelay.TotalSeconds, 1);
        }

        /// <summary>
        /// Requests are ignored until a training exists and reports IsPrepared.
        /// </summary>
        public void StartTraining()
        {
            if (training == null)
                return;

            if (!training.IsPrepared)
                return;

            DoStartTraining();
        }

        protected virtual void DoStartTraining()
        {
        }

        /// <summary>
        /// Unlike StartTraining, this does not check IsPrepared and only needs a training.
        /// </summary>
        public void PauseTraining()
        {
            if (training == null)
                return;

            DoPauseTraining();
        }

        /// <summary>
        /// Playback pauses only when training.Pause reports success, so a refused pause leaves the
        /// video running.
        /// </summary>
        protected virtual void DoPauseTraining()
        {
            if (!training.Pause())
                return;

            playbackHelper?.Pause();
        }

        /// <summary>
        /// Playback resumes and autoResume clears only after training.Resume succeeds; the
        /// DoResumeTraining hook runs last.
        /// </summary>
        public void ResumeTraining()
        {
            if (training == null)
                return;

            if (!training.Resume())
                return;

            playbackHelper?.Resume();

            autoResume = false;

            DoResumeTraining();
        }

        protected virtual void DoResumeTraining()
        {
        }

        /// <summary>
        /// On a successful finish, playback is paused before the DoFinishTraining hook runs.
        /// </summary>
        public void FinishTraining()
        {
            if (training == null)
                return;

            if (!training.Finish())
                return;

            playbackHelper?.Pause();

            DoFinishTraining();
        }

        /// <summary>
        /// This needs a video with both a player and a control. The URL is treated as HLS when it
        /// contains "m3u8", ignoring case. Decoder type is reported only for SydenorVideoPlayer
        /// and stays null otherwise.
        /// </summary>
        protected void EndFrameRateMonitoring(Guid activityId)
        {
            if (video == null)
                return;

            if (video.VideoPlayer == null || video.VideoPlayerControl == null)
            {
                Log.Error("TrainingFrameRateMonitoring argument IVideoPlayer or VideoPlayerControl exception.");
                return;
            }
            // The quality-down and hardware-acceleration checks run before Send, so their results
            // go into the same report. The FPS data is written after sending.
            trainingFrameRateMonitoring.CheckQualityDownCounter(video);
            trainingFrameRateMonitoring.CheckHwAcceleration(video);

            var isHls = video.SelectedVideoUrl.ToLower().Contains("m3u8");
            string decoderType = null;
            if (video.VideoPlayer is global::PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer)
                decoderType = (video.VideoPlayer as global::PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer).FrameProvider.GetType().Name;

            trainingFrameRateMonitoring.Send(activityId, video.VideoPlayer.GetType().Name, decoderType, isHls);
            trainingFrameRateMonitoring.WriteFpsData();
        }

        protected virtual void DoFinishTraining()
        {
        }

        /// <summary>
        /// Expects training and movingChecker to exist. Tutorial mode enables auto-pause even when
        /// the user's RouteAutoPause setting is off. For example, a running training with
        /// RouteAutoPause on and a stationary rider sets both flags and pauses.
        /// </summary>
        protected virtual void CheckAndPerformAutoPause()
        {
            if (!training.IsRunning)
                return;

            if ((!userSettings.RouteAutoPause) && (!settings.TutorialMode))
                return;

            if (autoPaused || movingChecker.IsActive)
                return;

            autoPaused = true;
            autoResume = true;
            PauseTraining();
        }

        /// <summary>
        /// A trial challenge task's ghost count overrides the user's setting. The count is
        /// reassigned every frame, so a settings change takes effect on the next frame.
        /// </summary>
        protected virtual void UpdateGhostRiders()
        {
            if (ghostRidersController != null)
            {
                if (settings.TrialChallengeTask != null)
                {
                    ghostRidersController.GhostRidersCount = settings.TrialChallengeTask.GhostCount;
                }
                else
                {
                    ghostRidersController.GhostRidersCount = userManager.GetRemoteSettings().GhostRiderCount;
                }
                ghostRidersController.Update();
            }
        }

        protected virtual void UpdateTestRiders()
        {
            // Test riders receive the cached userSettings, which OnUserSettingsChanged replaces.
            testRidersController?.Update(userSettings);
        }

        protected virtual void UpdateLiveSegments()
        {
            if (liveSegmentsController != null)
            {
                liveSegmentsController.Update();
            }
        }

        private void InitDynamicQualityAdaptation()
        {
            // arController is null when the route has no AR or AR setup failed; that value is
            // passed on as it is.
            gameObject.AddComponent<DynamicQualityAdaptation>().SetArController(arController);
        }

        /// <summary>
        /// Only camera distance and power unit are passed to the AR controller. The panorama flag
        /// set in InitAR keeps its initial value.
        /// </summary>
        protected virtual void OnUserSettingsChanged(UserSettingsChangedMessage message)
        {
            userSettings = message.Data;

            if (arController != null)
            {
                if (arController.RiderCameraDistance != message.Data.RiderCameraDistance)
                    arController.RiderCameraDistance = message.Data.RiderCameraDistance;

                if (arController.PowerUnit != message.Data.PowerUnit)
                    arController.PowerUnit = message.Data.PowerUnit;
            }
        }

        /// <summary>
        /// Applies only while streaming, so downloaded-file playback ignores quality changes. HLS
        /// keeps its URL and only changes the preferred quality; otherwise the URL is switched only
        /// when the route has a rendition at that quality.
        /// </summary>
        protected virtual void OnVideoQualityChanged(VideoQualityChangedMessage message)
        {

            if (video != null && video.VideoSource == VideoSource.Stream)
            {
                var videoUrlString = Backend.Route.RouteUtils.GetVideoForQuality(settings.Route.RouteInfo, message.VideoQuality)?.Url;
                var hlsUrlString = routeVideoManager.RouteHLSVideoManager.GetRouteHlsFileUrl(settings.Route.RouteInfo.Id);
                var player = video.VideoPlayer as global::PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer;
                if (!string.IsNullOrEmpty(hlsUrlString) && player != null)
                {
                    player.AutoQualityControlEnabled = true;
                    player.PreferedVideoQuality = message.VideoQuality;
                    log.Info($"Video player wih HLS support changed quality: {message.VideoQuality}");
                }
                else if (videoUrlString != null)
                {
                    video.SetVideoUrl(videoUrlString, VideoSource.Stream, arController != null ? arController.Route.CameraPositions.Length : 0);
                    log.Info($"Setup video player videourl:{videoUrlString} quality:{message.VideoQuality}");
                }
            }
        }

        /// <summary>
        /// Returns null when no activity exists or it has too few power samples. For example,
        /// MinActivityDuration 60 with 45 samples gives null. uploadState stays Uploading unless
        /// the training reports another state.
        /// </summary>
        protected Backend.Activity.Model.ActivityData CreateActivity(out Backend.Activity.ActivityUploadState uploadState)
        {
            uploadState = Backend.Activity.ActivityUploadState.Uploading;
            var activityData = training.CreateActivity();

            if (activityData == null || !CheckValidSamples(training, activityData.Timeseries.GetTimeSeriesDictionary(), SydenorAttribute.Power))
                return null;

            if (training.ActivityUpload != Backend.Activity.ActivityUploadState.Uploading)
                uploadState = training.ActivityUpload;

            return activityData;
        }

        /// <summary>
        /// Creates the analytics objects that Update and SetDashboardLoadingTimestamps use, so it
        /// runs in Initialize before any later step that could report to them.
        /// </summary>
        private void InitAnalytics()
        {
            InitAnalyticsFpsCounter();
            InitTrainingAnalytics();
            InitTrainingPerformanceAnalytics();
            InitLiveSegmentAnalytics();
        }

        /// <summary>
        /// Requires RouteData and its RouteInfo, and records the route's live segment count.
        /// </summary>
        private void InitLiveSegmentAnalytics()
        {
            liveSegmentAnalytics = new LiveSegmentAnalytics(analyticEventManager);
            liveSegmentAnalytics.WithSegmentsCount(RouteData.RouteInfo.LiveSegmentsCount);
        }

        private void InitAnalyticsFpsCounter()
        {
            analyticsFpsCounter = gameObject.AddComponent<TrainingAnalyticsFpsCounter>();
        }

        /// <summary>
        /// Fails when the attribute has no buffer or its count is below MinActivityDuration. An
        /// equal count passes, so 60 samples with a minimum of 60 returns true.
        /// </summary>
        private static bool CheckValidSamples(ITraining sourceTraining, IReadOnlyDictionary<SydenorAttribute, ActivityValuesBuffer> timeSeries, SydenorAttribute attribute)
        {
            if (!timeSeries.TryGetValue(attribute, out var powers))
                return false;

            if (powers.Count < sourceTraining.MinActivityDuration)
                return false;

            return true;
        }

        private void PauseVideoDownloads()
        {
            pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();
        }

        /// <summary>
        /// Does nothing when no downloads were paused or the list was never filled. Resume calls
        /// start without being awaited.
        /// </summary>
        private void ResumeVideoDownloads()
        {
            if (pausedVideoDownloads.IsNullOrEmpty())
                return;

            log.Info("ResumeVideoDownloads: " + string.Join(",", pausedVideoDownloads));

            foreach (var videoDownloadId in pausedVideoDownloads)
            {
                routeVideoManager.ResumeVideoDownloadAsync(videoDownloadId);
            }
        }

        /// <summary>
        /// The screen is updated only when the rounded total changes. A progress of -1 is shown as
        /// 0, and Colors.Clear is used when there is no current main level.
        /// </summary>
        private void UpdateCareerPoints()
        {
            var careerPoints = RoundedCareerPoints;

            if (careerPoints == lastCareerPoints)
                return;

            var careerLevelProgress = careerManager.GetCurrentProgress();

            screen.SetCareerPoints(careerPoints, careerLevelProgress != -1 ? careerLevelProgress : 0, careerManager.GetCurrentMainLevel()?.GetColor() ?? Colors.Clear);

            lastCareerPoints = careerPoints;
        }

        /// <summary>
        /// Success is checked first, so it can still be reported after an earlier Cancel or
        /// Timeout. After those checks comes a one-time fallback: if a downloaded file still has
        /// not prepared 20 seconds in, it is deleted and streaming starts.
        /// </summary>
        private void UpdatePrepared()
        {
            if (IsPrepared)
                return;

            if (CheckPrepared())
            {
                IsPrepared = true;
                OnPrepared();
                prepareFinished?.Invoke(TrainingPreparedResult.Success);
                return;
            }

            if (!isPrepareCancelled && prepareCancellationToken.IsCancellationRequested)
            {
                isPrepareCancelled = true;
                prepareFinished?.Invoke(TrainingPreparedResult.Cancel);
                return;
            }

            if (!isPrepareTimedOut && CheckPreparedTimeout())
            {
                isPrepareTimedOut = true;
                prepareFinished?.Invoke(TrainingPreparedResult.Timeout);
                trainingAnalytics.SetPreparingRouteTimeouted();

                if (!CheckVideoPrepared())
                    log.Info("Video preparation timed out.");

                if (!CheckARPrepared())
                    log.Info("AR preparation timed out.");
                return;
            }


            // The fallback applies only while a video is expected, not yet prepared, and not yet
            // retried.
            if (!VideoAvailable || IsVideoPrepared || downloadedVideoFailCheckDone )
                return;

            if (startInitVideoTimestamp.HasValue && global::PeldaRia.Utils.Clocks.Clock.SecondsSince(startInitVideoTimestamp.Value) > 20)
            {
                downloadedVideoFailCheckDone = true;

                if (routeVideoManager.ContainsVideoFile(settings.Route.Id))
                {
                    log.Warn("Video loading timeout for downaloded video. Deleteing video and try stream");
                    routeVideoManager.DeleteVideo(settings.Route.Id);

                    FlashMessageFactory.Create(I18n.Training.Get("downloadedVideoPlaybackFailed"), PeldaRia.UI.FlashMessage.FlashMessageType.Warning, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom).Show();

                    var appSettingsData = appSettingsManager.Load();

                    // Resetting the timestamp gives the stream a full video timeout. If video
                    // setup began at 0s and the fallback runs at 20s, a timeout is reported at 60s
                    // instead of 40s.
                    startInitVideoTimestamp = global::PeldaRia.Utils.Clocks.Clock.Now;
                    SetupVideoStreamUrl(appSettingsData, out _);
                }
            }
        }

        /// <summary>
        /// Trainings without a career session are ignored; the set ignores a session added twice.
        /// </summary>
        protected void AddCareerSession(ITraining training)
        {
            if (training.CareerSession != null)
            {
                trainingCareerSessions.Add(training.CareerSession);
            }
        }

        void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message)
        {
            OnVideoQualityChanged(message);
        }

        void IHandle<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
        {
            OnUserSettingsChanged(message);
        }

        /// <summary>
        /// The coroutine waits 3 seconds and then plays the level-up animation, which reports its
        /// duration. It then waits that long plus 1 second before queuing the notification and
        /// calling the screenshot hook.
        /// </summary>
        void IHandle<Backend.Career.Session.CareerLevelChangedMessage>.Handle(Backend.Career.Session.CareerLevelChangedMessage message)
        {
            IEnumerator WaitLevelChange()
            {
                yield return new WaitForSeconds(LevelUpAnimationDelay);
                screen.PlayLevelUpAnimation(message.LevelChangeInfo.NewLevelIndex, out var effectAnimationDuration);

                yield return new WaitForSeconds(effectAnimationDuration + LevelUpNotificationDelay);
                TriggerLevelUpNotification(message.LevelChangeInfo);
                TriggerLevelUpScreenshot(message.LevelChangeInfo);
            }

            StartCoroutine(WaitLevelChange());
        }

        /// <summary>
        /// A null message gives a null achievement, which TriggerAchievementCompletedNotification
        /// ignores.
        /// </summary>
        void IHandle<Backend.Career.Achievements.CareerAchievementCompletedMessage>.Handle(Backend.Career.Achievements.CareerAchievementCompletedMessage message)
        {
            TriggerAchievementCompletedNotification(message?.Achievement);
        }

        void IHandle<LiveSegment.LiveSegmentFinishedMessage>.Handle(LiveSegment.LiveSegmentFinishedMessage message)
        {
            // Finished-segment notifications from messages always use the one-second delay.
            TriggerLiveSegmentFinishedNotifications(message?.FinishedSegmentData, true);
        }

        void IHandle<LiveSegment.LiveSegmentReadyMessage>.Handle(LiveSegment.LiveSegmentReadyMessage message)
        {
            TriggerLiveSegmentReadyNotification(message?.SegmentData);
        }

        /// <summary>
        /// Skips when any level part is missing or the index is -1. The title shows the index plus
        /// one, so index 2 appears as the main level title followed by 3.
        /// </summary>
        private void TriggerLevelUpNotification(Backend.Career.Session.CareerLevelChange levelChangedInfo)
        {
            if (levelChangedInfo == null)
                return;

            var newLevelData = levelChangedInfo.NewLevel;
            var mainLevel = levelChangedInfo.CurrentMainLevel;
            var newMainLevelIndex = levelChangedInfo.NewLevelIndex;

            if (newLevelData == null || mainLevel == null || newMainLevelIndex == -1)
                return;

            AddBasicNotification(
                I18n.Training.Get("levelUpNotificationText"),
                mainLevel.Title + " " + (newMainLevelIndex + 1),
                mainLevel.BadgeData.Url,
                mainLevel.GetColor());
        }

        /// <summary>
        /// Empty in the base class. Overrides can fill LevelUpScreenshot, whose texture OnDestroy
        /// destroys.
        /// </summary>
        protected virtual void TriggerLevelUpScreenshot(Backend.Career.Session.CareerLevelChange levelChangedInfo)
        {
        }

        /// <summary>
        /// Notification-only achievements use the "congratulations" text key; others use the
        /// achievement text key.
        /// </summary>
        private void TriggerAchievementCompletedNotification(Backend.Career.Achievements.CareerAchievementData achievement)
        {
            if (achievement == null)
                return;

            AddBasicNotification(
                I18n.Training.Get(achievement.NotificationOnly ? "congratulations" : "achievementNotificationText"),
                achievement.Title,
                achievement.Badge.Url);
        }

        /// <summary>
        /// Without a Premium connection the note is limited to name, time and gender. Premium adds
        /// differences to the best time and the personal record. NotificationController must be
        /// non-null; the calling method checks it.
        /// </summary>
        private void TriggerLiveSegmentTimesNotification(LiveSegment.LiveSegmentResult segmentResult, Backend.LiveSegment.Model.LiveSegmentConnectionType connection)
        {
            var currentTime = segmentResult.Time;

            var note = new LiveSegmentFinishedNotificationData
            {
                Name = segmentResult.Name,
                Time = global::PeldaRia.Utils.Formatters.TimeFormatter.Format(currentTime, global::PeldaRia.Utils.Formatters.TimeFormat.Style3),
                Gender = segmentResult.RiderGender,
                Limited = connection != Backend.LiveSegment.Model.LiveSegmentConnectionType.Premium
            };

            if (note.Limited)
            {
                NotificationController.AddNotification(note, true);
                return;
            }
            
            note.TimeBest = LiveSegment.LiveSegmentResultHelper.GetDifferenceTime(currentTime, segmentResult.TimeBest, global::PeldaRia.Utils.Formatters.TimeFormat.Style3, out var _);
            note.TimePr = LiveSegment.LiveSegmentResultHelper.GetDifferenceTime(currentTime, segmentResult.TimePr, global::PeldaRia.Utils.Formatters.TimeFormat.Style3, out var _);

            NotificationController.AddNotification(note, true);
        }

        /// <summary>
        /// Shown only for Premium connections and only when the result beat the best time or the
        /// personal record.
        /// </summary>
        private void TriggerLiveSegmentOvercomeNotification(LiveSegment.LiveSegmentResult segmentResult, Backend.LiveSegment.Model.LiveSegmentConnectionType connection)
        {
            if (connection != Backend.LiveSegment.Model.LiveSegmentConnectionType.Premium)
                return;

            if (!segmentResult.OvercomeBest && !segmentResult.OvercomePr)
                return;

            var note = new LiveSegmentFinishedNotificationData
            {
                Gender = segmentResult.RiderGender,
                OvercomeBest = segmentResult.OvercomeBest,
                OvercomePr = segmentResult.OvercomePr
            };

            NotificationController.AddNotification(note, true);
        }

        /// <summary>
        /// Takes effect only in debug editor builds and is ignored in all other builds.
        /// </summary>
        public void SetStravaConnectionTypeDebug(Backend.LiveSegment.Model.LiveSegmentConnectionType type)
        {
            if (!(BuildConfig.IsDebug && BuildConfig.IsEditor))
                return;

            StravaConnectionType = type;
        }

        /// <summary>
        /// LevelUpScreenshot is a value tuple, so reading Item1 is valid even when it was never
        /// assigned. The texture is destroyed here because the screen owns it.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            liveSegmentsController?.OnDestroy();

            if (LevelUpScreenshot.Item1 != null)
                Destroy(LevelUpScreenshot.Item1);
        }
    }
}
