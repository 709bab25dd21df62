using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Instructions;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Workout;
using Sydenor.UI.Training;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Training.TestRiders;
using Sydenor.UI.Workout.Activity;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.CrashReportHandler;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutTrainingScreenController : BaseTrainingScreenController,
        IHandle<CompAppActionMessage>
    {
        private const string CrashReportWorkoutTrainingKey = "workout_training";

        private const double EffortMultiplicatorStep = 0.02;
        private const float UpdatePositionMarkerInterval = 1f;
        private const float UpdateChartInterval = 1f;
        private const int CountdownTimeSeconds = 3;

        private DeviceSetManager deviceSetManager;
        private FeatureManager featureManager;
        private ITrainingAnalyticsManager trainingAnalyticsManager;
        private ISessionSnapshotManager sessionSnapshotManager;

        private WorkoutData workoutDataModif;

        private WorkoutEffortPlotData effortData;
        private List<WorkoutIntervalSkip> skips = new List<WorkoutIntervalSkip>();

        private float countdown = float.MinValue;

        private float startTime;
        private float powerAvailableTime;

        private double workoutValueScale = 1.0;

        private double lastUpdatePositionMarkerTrainingTime = double.MinValue;
        private double lastUpdateChartTrainingTime = double.MinValue;

        public WorkoutIntervalProgressViewAnimator IntervalProgressViewAnimator;

        public MainTrainingValuesViewController MainValuesViewController { get; set; }
        public PerformanceValuesViewController PerformanceValuesViewController { get; set; }
        public TimeValuesViewController TimeValuesViewController { get; set; }
        public EffortViewController EffortViewController { get; set; }

        protected WorkoutTrainingScreenBase Screen => screen as WorkoutTrainingScreenBase;
        protected override bool AllowsTrainingAutoStart => true;
        private WorkoutTraining Training => training as WorkoutTraining;

        public (double Ftp, double CareerFtp, double CareerIntensityFactor) CareerInfoDebugValues =>
            (Training.MainRider.EstimatedFtp, Training.MainRider.CareerFtp, Training.MainRider.CareerIntensityFactor);

        protected override bool AllowsCareerPointsUpdate => true;

        private WorkoutData WorkoutData => settings?.Workout;

        private int snapshotCounter = 0;

        public Guid TrainingSessionId { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName(CrashReportWorkoutTrainingKey);

            deviceSetManager = IoC.Get<DeviceSetManager>();
            featureManager = IoC.Get<FeatureManager>();
            trainingAnalyticsManager = IoC.Get<ITrainingAnalyticsManager>();
            sessionSnapshotManager = IoC.Get<ISessionSnapshotManager>();
        }

        protected override void Start()
        {
            base.Start();

            startTime = Time.time;

            DoUpdateChart();
            DoUpdatePositionMarker();

            snapshotCounter = 0;

            if (arController != null)
            {
                arController.LockIdleAnimations = true;
            }
        }

        protected override void Update()
        {
            base.Update();
            UpdateTraining();
            UpdateCountdown();
            UpdateChart();
            UpdatePositionMarker();
        }

        public override void Initialize(TrainingScreenSettings settings, CancellationToken ct, Action<TrainingPreparedResult> prepareFinished)
        {
            TrainingSessionId = settings.SessionId;
            base.Initialize(settings, ct, prepareFinished);

            playbackHelper = new TrainingPlaybackHelper(video, arController);

            // Factor for converting watts into the workout's own units, taken from 1 W for the
            // main rider's weight and FTP. DoUpdatePositionMarker multiplies the raw power by it,
            // so the marker sits on the same scale as the chart.
            workoutValueScale = WorkoutHelper.ConvertWattsToWorkoutUnits(1.0, WorkoutData.Type, Training.MainRider.Weight, Training.MainRider.Ftp);
            // Deep copy so skips and resistance changes can rewrite intervals and values without
            // touching WorkoutData. The chart draws both, the planned plan and this modified one.
            workoutDataModif = fastJSON.JSON.DeepCopy(WorkoutData);
            Screen.ShowStartTrainingDialog();

            InitWorkoutInstructions();
            InitTrialChallengeInstructions();
        }

        private void InitWorkoutInstructions()
        {
            // A trial challenge task with its own instructions takes precedence.
            // InitTrialChallengeInstructions handles that case, so the workout's instructions are
            // ignored to avoid initializing the instructions view twice.
            var challengeInstructions = settings?.TrialChallengeTask?.Instructions;
            if (!challengeInstructions.IsNullOrEmpty())
            {
                return;
            }
            var instructions = settings?.Workout?.Instructions;
            if (instructions.IsNullOrEmpty())
            {
                return;
            }
            var timeInstructions = instructions.Select(i => new TimeInstruction(i.Text, TimeSpan.FromSeconds(i.TimeFromStart),
                TimeSpan.FromSeconds(i.ShowTimeDuration))).ToList();

            Screen.InitInstructionsView();

            Screen.InstructionsView.Controller.Initialize(Training, timeInstructions);
        }

        private void InitTrialChallengeInstructions()
        {
            var challengeInstructions = settings?.TrialChallengeTask?.Instructions;
            if (challengeInstructions.IsNullOrEmpty())
            {
                return;
            }

            var timeInstructions = challengeInstructions.Select(i => i.TimeInstruction).ToList();

            Screen.InitInstructionsView();

            Screen.InstructionsView.Controller.Initialize(Training, timeInstructions);
        }

        public override void Close()
        {
            log.Info("Closing workout training screen");
            // FinishTraining runs before base.Close and before the activity is built, so the
            // analytics and the event unsubscription in DoFinishTraining happen first.
            FinishTraining();
            base.Close();

            CreateActivityAndShowDetailScreen();
        }

        /// <summary>
        /// Remote commands from the companion app go through the same paths as the on-screen
        /// controls. Stop closes the screen directly, and EndWarmup and EndCooldown are ignored
        /// here.
        /// </summary>
        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            switch (message.Action)
            {
                case CompAppIncomingActionType.Start:
                    StartTraining();
                    break;

                case CompAppIncomingActionType.Pause:
                    PauseTraining();
                    break;

                case CompAppIncomingActionType.Resume:
                    ResumeTraining();
                    break;

                case CompAppIncomingActionType.IncreasePower:
                    IncreaseResistance();
                    break;

                case CompAppIncomingActionType.DecreasePower:
                    DecreaseResistance();
                    break;

                case CompAppIncomingActionType.ResetPower:
                    ResetResistance();
                    break;

                case CompAppIncomingActionType.SkipInterval:
                    SkipInterval();
                    break;

                case CompAppIncomingActionType.TakeSnapshot:
                    TakeSnapshot();
                    break;

                case CompAppIncomingActionType.Stop:
                    Close();
                    break;

                case CompAppIncomingActionType.EndWarmup:
                case CompAppIncomingActionType.EndCooldown:
                default:
                    break;
            }
        }

        private void TakeSnapshot()
        {
            if (arController != null)
            {
                var screenshot = screenshotMaker.TakeScreenshot(arController);
                // The counter is incremented before use, so names start at snapshot_001.jpg.
                // PadLeft only pads, so the 1000th snapshot is snapshot_1000.jpg.
                var snapshotFile = $"snapshot_{(++snapshotCounter).ToString().PadLeft(3, '0')}.jpg";
                var snapshotData = new SessionSnapshotImage(snapshotFile, screenshot, settings.SessionId.ToString(), Training.Time);

                sessionSnapshotManager.PublishSnapshotForSession(snapshotData);
            }
        }

        /// <summary>
        /// The countdown runs only while it is positive and this screen is on top. A covering menu
        /// therefore freezes it rather than letting it expire unseen.
        /// </summary>
        private void UpdateCountdown()
        {
            if (countdown <= 0 || !screen.IsOnTop)
            {
                return;
            }

            // If training is neither prepared nor paused, there is nothing to start or resume, so
            // the countdown is cancelled and reset to the idle marker.
            if (!training.IsPrepared && !training.IsPaused)
            {
                countdown = float.MinValue;
                Screen.HideCountdown();
                return;
            }

            countdown -= Time.deltaTime;
            Screen.ShowCountdown(countdown);

            if (countdown <= 0)
            {
                // Resetting to float.MinValue before acting lets StartCountdown arm a new
                // countdown later. Zero would not count as idle in StartCountdown.
                countdown = float.MinValue;

                // The same countdown serves both the first start and resuming after a pause.
                if (training.IsPaused)
                {
                    ResumeTraining();
                }
                else if (training.IsPrepared)
                {
                    DoStartTrainingInternal();
                }
            }

            // Runs after the possible reset, so the companion app receives float.MinValue once the
            // countdown has ended or been cancelled.
            if (signalRAppStateProvider != null)
            {
                signalRAppStateProvider.SetCountdown(countdown);
            }
        }

        public void StartCountdown()
        {
            // float.MinValue marks "no countdown running". A second start request during a
            // countdown does not restart it from 3 seconds.
            if (countdown == float.MinValue)
            {
                countdown = CountdownTimeSeconds;
            }
        }

        public override void ShowMenu()
        {
            var screen = UIScreen.CreateScreen<MenuScreen, MenuScreenDesktop, MenuScreenMobile, MenuScreenDesktop>();
            var controller = screen.Controller;

            screen.Video.Active = false;
            screen.Map.Active = false;
            screen.Statistics.Active = false;
            screen.RemoveFindRiderButton();
            screen.RemoveLapButton();

            controller.EndRideAction = EndRide;
            controller.Workout = true;
            controller.ARUnavalailable = arController == null;

            ScreensController.Push(screen);
        }

        private void DoStartTrainingInternal()
        {
            // If Start fails, nothing is subscribed or bound, so DoFinishTraining's
            // unsubscriptions are harmless no-ops for these handlers.
            if (!training.Start())
            {
                return;
            }

            AddCareerSession(training);

            playbackHelper?.Resume();
            CrashReportHandler.SetUserMetadata(CrashReportWorkoutTrainingKey, "YES");

            Training.MainRider.FinishLineCrossed += MainRider_FinishLineCrossed;
            Training.TrainingCompleted += Training_TrainingCompleted;

            MainValuesViewController.SydenorRider = Training.MainRider;
            PerformanceValuesViewController.SydenorRider = Training.MainRider;
            TimeValuesViewController.SydenorRider = Training.MainRider;
            EffortViewController.SydenorRider = Training.MainRider;

            // The interval bars are built from the unmodified WorkoutData. Later resistance
            // changes reach them only through UpdateCurrentMultiplicator.
            IntervalProgressViewAnimator.PrepareIntervals(Training.WorkoutTime, WorkoutData, Training.MainRider.Weight, Training.MainRider.Ftp);
        }

        protected override void DoStartTraining()
        {
            // Starting from the dialog only arms the 3-second countdown. The actual start happens
            // in UpdateCountdown through DoStartTrainingInternal.
            StartCountdown();
            Screen.HideStartTrainingDialog();
        }

        protected override void DoFinishTraining()
        {
            CrashReportHandler.SetUserMetadata(CrashReportWorkoutTrainingKey, "NO");

            var duration = Time.time - startTime;
            // This is the share of wall-clock time since Start during which a power value was
            // present, for example 540 s with power out of 600 s gives 0.9. It is -1 when no time
            // has elapsed.
            var powerAvailableRatio = duration > 0 ? powerAvailableTime / duration : -1;
            trainingAnalytics.SetPowerAvailable(powerAvailableRatio);
            trainingAnalytics.SetTrainingData(Training, Time.frameCount);

            Training.MainRider.FinishLineCrossed -= MainRider_FinishLineCrossed;
            Training.TrainingCompleted -= Training_TrainingCompleted;
            Training.RiderAdded -= Training_RiderAdded;
            Training.RiderRemoved -= Training_RiderRemoved;

            MainValuesViewController.SydenorRider = null;
            PerformanceValuesViewController.SydenorRider = null;
            TimeValuesViewController.SydenorRider = null;

            // These reports are fire-and-forget, and their results are ignored.
            trialChallengeManager.FinishChallengeTaskActivity(Training, TrainingSessionId).AsyncCall(null, () => { });

            trainingPerformanceAnalytics
                .WithTraining(Training)
                .WithFpsData(TrainingAnalyticsFpsData.Create(analyticsFpsCounter))
                .SendAsync()
                .AsyncCall(null, () => { });

            trainingAnalyticsManager.SendActivityCompletedAsync(Training, VideoAvailable, powerAvailableRatio)
                .AsyncCall(null, () => { });

            EndFrameRateMonitoring(TrainingSessionId);
        }

        public void IncreaseResistance()
        {
            // Each step changes the multiplier by 0.02, for example 1.00 to 1.02.
            // Training.SetEffortMultiplicator decides whether the value is accepted.
            SetEffortMultiplicator(Training.EffortMultiplicator + EffortMultiplicatorStep);
        }

        public void DecreaseResistance()
        {
            SetEffortMultiplicator(Training.EffortMultiplicator - EffortMultiplicatorStep);
        }

        public void ResetResistance()
        {
            SetEffortMultiplicator(1.0);
        }

        public void EndRide()
        {
            // Ending a ride that never started, or an FTP test past its intervals (current
            // interval id -1), closes the screen. Otherwise the ride only pauses and any running
            // countdown is cancelled.
            if (Training.State == TrainingState.Prepared)
            {
                Close();
            }
            else if (Training.Workout.IsFtpTest() && Training.CurrentInterval.Id == -1)
            {
                Close();
            }
            else
            {
                countdown = float.MinValue;
                PauseTraining();
            }
        }

        public void SkipInterval()
        {
            // -1 means there is no interval to skip at the current workout time.
            var intervalToSkipIndex = workoutDataModif.SkipInterval(Training.WorkoutTime);
            if (intervalToSkipIndex == -1)
            {
                return;
            }

            // The duration is read from the modified data, so an interval already shortened by a
            // split is skipped by its remaining length.
            var skippedIntervalDuration = workoutDataModif.Intervals[intervalToSkipIndex].Duration;
            Training.GetTimes(out var time, out var workoutTime);

            var skip = new WorkoutIntervalSkip
            {
                TrainingTime = time,
                WorkoutTime = workoutTime,
                Duration = skippedIntervalDuration,
            };

            // The skip list is shared with effortData.Skips by reference, so the chart and the
            // activity summary see it without copying.
            skips.Add(skip);
            Training.Skip(skippedIntervalDuration);
            DoUpdateChart();
            DoUpdatePositionMarker();

            trainingAnalytics.SetTrainingPartSkipped(true);
        }

        public void LayoutPositionMarker()
        {
            DoUpdatePositionMarker();
        }

        public void SetSignalRTrainingState(TrainingState state)
        {
            signalRAppStateProvider.SetTrainingSessionTrainingState(state);
        }

        private void SetEffortMultiplicator(double value)
        {
            // The chart is rewritten only when Training accepts the new multiplier.
            if (Training.SetEffortMultiplicator(value))
            {
                DoSetEffortMultiplicator();
            }
        }

        private void DoSetEffortMultiplicator()
        {
            var workoutTime = Training.WorkoutTime;
            var targetValueFunc = Training.TargetValueFunc;

            // This splits the modified interval at the current time, so only the part from now on
            // gets the new value and the ridden part keeps its old target.
            var index = workoutDataModif.SplitInterval(workoutTime);
            if (index != -1)
            {
                var interval = WorkoutData.GetInterval(workoutTime);
                // Targets come from the original WorkoutData times the multiplier, not from the
                // modified values. Repeated steps therefore do not compound, for example 200 W ×
                // 1.04 = 208 W.
                var value = targetValueFunc(interval) * Training.EffortMultiplicator;
                workoutDataModif.SetValueAt(index, value);

                for (var i = index + 1; i < workoutDataModif.Intervals.Count; i++)
                {
                    var intervalModif = workoutDataModif.Intervals[i];
                    // Matched by id because splits and skips shift indices in the modified list.
                    // Intervals with no original counterpart are left unchanged.
                    interval = WorkoutData.GetIntervalWithId(intervalModif.Id);
                    if (interval != null)
                    {
                        value = targetValueFunc(interval) * Training.EffortMultiplicator;
                        workoutDataModif.SetValueAt(i, value);
                    }
                }

                DoUpdateChart();
                DoUpdatePositionMarker();

                IntervalProgressViewAnimator.UpdateCurrentMultiplicator((float)Training.EffortMultiplicator);
            }
        }

        protected override void DoPauseTraining()
        {
            base.DoPauseTraining();
            Screen.ShowTrainingPausedDialog();
        }

        protected override void DoResumeTraining()
        {
            Screen.HideTrainingPausedDialog();
        }

        protected override void InitTraining()
        {
            training = trainingManager.CreateWorkoutTraining(WorkoutData, RouteData, TrainingSessionId);

            Training.RiderAdded += Training_RiderAdded;
            Training.RiderRemoved += Training_RiderRemoved;

            foreach (var rider in Training.AllRiders)
            {
                updateResolver.AddRider(rider);
            }

            // TimeSpan.Zero is passed, the same as in InitMovingChecker, so both construct the
            // checker identically.
            movingChecker = new MovingChecker(Training.MainRider, deviceSetManager, TimeSpan.Zero)
            {
                ActivityChangedAction = OnMovingChanged
            };

            // PowerSamples may still be null here if the rider has no power buffer yet.
            // CheckAndSetEffortDataPower fills it on a later frame.
            effortData = new WorkoutEffortPlotData
            {
                PowerSamples = Training.MainRider.PowerBuffer?.Samples,
                Skips = skips,
                Ftp = Training.MainRider.Ftp,
                Weight = Training.MainRider.Weight
            };
        }

        protected override void InitMovingChecker()
        {
            movingChecker = new MovingChecker(Training.MainRider, deviceSetManager, TimeSpan.Zero)
            {
                ActivityChangedAction = OnMovingChanged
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

        protected override void InitGhostRidersController()
        {
            if (ghostRidersController != null)
            {
                return;
            }

            if (arController == null)
            {
                return;
            }

            ghostRidersController = new WorkoutGhostRidersController(training, true);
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

            if (arController == null)
            {
                return;
            }

            testRidersController = new WorkoutTestRidersController(training, userSettings);
        }

        protected override void InitLiveSegmentsController()
        {
            // do nothing
        }

        private void UpdateTraining()
        {
            // Order matters: training advances first so that power data, auto-pause, the animator
            // and the buttons all read this frame's state.
            Training.Update();
            CheckAndSetEffortDataPower();
            updateResolver.Update(Training.MainRider.UserId, -1);
            CheckAndPerformAutoPause();
            IntervalProgressViewAnimator.UpdateAnimator(Training.WorkoutTime);
            UpdateSkipAndPauseButton();
        }

        private void MainRider_FinishLineCrossed(IRouteRider rider)
        {
            // Crossing the finish line sends the rider back to the start, so the route loops while
            // the workout runs on time.
            rider.BackToStart();
        }

        private void Training_TrainingCompleted(object sender, EventArgs e)
        {
            trainingAnalytics.SetCancelledByUser(false);

            Screen.ShowTrainingCompleteDialog();
            FinishTraining();

            // The completion dialog stays for 5 seconds before Close builds the activity. Close
            // calls FinishTraining again.
            Invoke(nameof(Close), 5f);
        }

        private void Training_RiderRemoved(int riderId)
        {
            updateResolver.RemoveRider(riderId);
        }

        private void Training_RiderAdded(IRouteRider rider)
        {
            updateResolver.AddRider(rider);
        }

        private void ShowActivityDetailScreen(ActivityData activity, ActivityFtpTestResult ftpResult)
        {
            var screen = UIScreen.CreateScreen<ActivityDetailScreenBase, ActivityDetailScreenDesktop, ActivityDetailScreenBase, ActivityDetailScreenDesktop>();
            try
            {
                screen.Controller.LevelUpScreenshot = LevelUpScreenshot;
                // The screenshot is handed over once and cleared, so a later detail screen cannot
                // show it again.
                LevelUpScreenshot = default;

                ScreensController.PopToFirst();

                screen.Controller.SetActivityData(Training, activity, effortData, ftpResult, trainingAnalytics);
                screen.Controller.SetCareerPoints(RoundedCareerPointsPedalling, RoundedCareerPointsAchievements);
                ScreensController.Push(screen);

                var summary = new AppTrainingSessionSummaryData
                {
                    CareerPoints = new AppTrainingSessionSummaryCareerPointsData
                    {
                        Bonus = RoundedCareerPointsAchievements,
                        Ride = RoundedCareerPointsPedalling
                    },
                    Totals = new AppTrainingSessionSummaryTotalData
                    {
                        Time = activity.ElapsedTimeInSeconds,
                    },
                    Averages = new AppTrainingSessionSummaryAvarageData
                    {
                        Power = Training.MainRider.GetSamplesBuffer(SydenorAttribute.Power)?.Average ?? 0,
                        Cadence = Training.MainRider.GetSamplesBuffer(SydenorAttribute.Cadence)?.Average ?? 0,
                        HeartRate = Training.MainRider.GetSamplesBuffer(SydenorAttribute.HeartRate)?.Average ?? 0
                    }
                };
                signalRAppStateProvider?.SetTrainingSessionSummary(summary);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to show activity detail");
                signalRAppStateProvider?.EndTrainingSessionState();
            }
        }

        protected override void CheckAndPerformAutoPause()
        {
            // No auto-pause during the first 5 seconds of training time, giving the rider time to
            // start pedalling.
            if (Training.Time < 5f)
            {
                return;
            }

            base.CheckAndPerformAutoPause();
        }

        protected override void CreateActivityAndShowDetailScreen()
        {
            var activity = CreateActivity(out var state);
            if (activity != null)
            {
                ActivityFtpTestResult ftpTestResult = null;
                if (WorkoutData.IsFtpTest())
                {
                    // If no peak over the measured interval duration is available (NaN), the test
                    // counts as failed. Otherwise the new FTP is 95 % of that peak, rounded, for
                    // example 300 W gives 285.
                    var measuredIntervalPower = Training.MainRider.GetPeakPower(WorkoutManager.FtpTestMeasuredIntervalDuration);
                    ftpTestResult = double.IsNaN(measuredIntervalPower)
                        ? new ActivityFtpTestResult { Success = false }
                        : new ActivityFtpTestResult { Success = true, NewValue = (int)Math.Round(measuredIntervalPower * 0.95) };
                }
                ShowActivityDetailScreen(activity, ftpTestResult);
            }
            else
            {
                // No activity was created, so only the analytics are sent and the app session is
                // ended.
                trainingAnalytics.Send(false);
                signalRAppStateProvider?.EndTrainingSessionState(training, null);
            }
        }

        protected override void OnMovingChanged(bool moving)
        {
            if (training != null && training.IsPaused && moving && autoResume)
            {
                ResumeTraining();
            }

            // Any movement clears the auto-paused flag, even if auto-resume is off.
            if (moving)
            {
                autoPaused = false;
            }
        }

        protected override void UpdateTelemetry()
        {
            base.UpdateTelemetry();

            if (!double.IsNaN(Training.MainRider.GetCurrentValue(SydenorAttribute.Power)))
            {
                powerAvailableTime += Time.deltaTime;
            }
        }

        private void CheckAndSetEffortDataPower()
        {
            // Assigned only while null, so the first buffer found is kept for the rest of the
            // session.
            effortData.PowerSamples ??= Training.MainRider.PowerBuffer?.Samples;
        }

        private void UpdateChart()
        {
            // Redraws at most once per second of training time. Manual changes call DoUpdateChart
            // directly, and the min-value start forces the first draw.
            if (Training.Time - lastUpdateChartTrainingTime > UpdateChartInterval)
            {
                DoUpdateChart();
            }
        }

        private void DoUpdateChart()
        {
            Screen.UpdateChart(WorkoutData, workoutDataModif, effortData);
            lastUpdateChartTrainingTime = Training.Time;
        }

        private void UpdatePositionMarker()
        {
            if (Training.Time - lastUpdatePositionMarkerTrainingTime > UpdatePositionMarkerInterval)
            {
                // The marker animates over the 1 s interval, so it moves smoothly between updates.
                // Direct calls snap it without animation.
                DoUpdatePositionMarker(UpdatePositionMarkerInterval);
            }
        }

        private void DoUpdatePositionMarker(float animationDuration = 0f)
        {
            var time = Training.WorkoutTime;
            var power = Training.MainRider.GetCurrentValue(SydenorAttribute.Power);
            // A missing power reading is shown as 0 on the marker.
            if (double.IsNaN(power)) {
                power = 0;
            }

            var value = power * workoutValueScale;
            Screen.UpdatePositionMarker(time, value, animationDuration);
            lastUpdatePositionMarkerTrainingTime = Training.Time;
        }

        private void UpdateSkipAndPauseButton()
        {
            // FTP tests past the last interval (id -1) disable skip and pause. Otherwise they are
            // enabled only while training is running.
            if (Training.Workout.IsFtpTest() && Training.CurrentInterval.Id == -1)
            {
                Screen.SetSkipAndPauseEnabled(false);
                return;
            }
            Screen.SetSkipAndPauseEnabled(Training.State == TrainingState.Running);
        }

        protected override void TriggerLevelUpScreenshot(CareerLevelChange levelChangedInfo)
        {
            if (levelChangedInfo == null)
            {
                return;
            }

            if (!featureManager.HasFlag(FeatureFlag.LevelUpScreenshots))
            {
                return;
            }

            if (arController == null)
            {
                return;
            }

            var screenshot = screenshotMaker.TakeScreenshot(arController);
            if (screenshot != null)
            {
                LevelUpScreenshot = (screenshot, levelChangedInfo);
            }
        }
    }
}
