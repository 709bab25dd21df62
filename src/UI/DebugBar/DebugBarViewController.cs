/*
 * Drives an on-screen debug bar. Every frame, Update polls the frame counter, graphics quality,
 * memory, career values, route flags, video player and lag counter, and pushes formatted text into
 * the DebugBarView. The screen-specific readouts depend on topScreenController, which only the
 * ScreenAppearedMessage handler sets, so the per-frame methods and the career buttons act on
 * whichever screen last appeared. The public methods act as button handlers: they move career
 * points by about one level, send or wipe test BrazeController data, fire sample training
 * notifications, and toggle or tune the device simulator through DeviceSetManager.
 */
using Caliburn.Micro;
using Sydenor.UI.Braze;
using Sydenor.UI.Braze.Data.CustomEvent;
using Sydenor.UI.Training;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.Workout.Common.TopBar;
using Sydenor.UI.Workout.Training;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using System;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Quality;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.Video;
using PeldaRia.Video.SydenorVideoPlayer;
using UnityEngine;
using UnityEngine.Profiling;
using Action = System.Action;
using Color = UnityEngine.Color;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.UI.DebugBar {
    public class DebugBarViewController : ViewController, IHandle<DynamicQualityChangedMessage>, IHandle<ScreenAppearedMessage> {
        /// <summary>
        /// Exponent linking the simulator slider position to simulator power: SetSimulator raises
        /// the slider value to this power, and InitSimulator raises the mapped power to its
        /// inverse.
        /// </summary>
        private const float SimulatorPowerBehavior = 1.5f;
        private FpsCounter fpsCounter;
        private DebugBarView view;
        private GraphicsQualityController graphicsQualityController;
        /// <summary>
        /// Last controller reported by ScreenAppearedMessage; it stays null until the first such
        /// message arrives, and then none of the screen-specific type checks match.
        /// </summary>
        private ScreenControllerBase topScreenController = null;

        private TrainingManager trainingManager;
        private DeviceSetManager deviceSetManager;
        private GameObject videoObject;

        /// <summary>
        /// Lag count seen on the previous frame, kept so the lag label is rewritten and the signal
        /// effect fired only when the count changes.
        /// </summary>
        private int lastLagsCount = 0;


        protected override void Awake() {
            base.Awake();

            view = GetComponent<DebugBarView>();
            deviceSetManager = IoC.Get<DeviceSetManager>();

            // Paired with the removal in OnDestroy so the static event does not keep calling into
            // a destroyed controller.
            Application.lowMemory += OnLowMemoryWarning;
        }

        protected override void Start() {
            base.Start();

            fpsCounter = FpsCounter.SharedInstance;
            // The true argument also searches inactive parents, so a quality controller on a
            // disabled ancestor is still found.
            graphicsQualityController = gameObject.GetComponentInParent<GraphicsQualityController>(true);
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            Application.lowMemory -= OnLowMemoryWarning;
        }

        /// <summary>
        /// Runs every frame, but the FPS and quality readouts refresh every 10th frame and RAM
        /// every 30th, based on FpsCounter.FrameIndex.
        /// </summary>
        private void Update() {
            UpdateFpsCount();
            UpdateQualityMode();
            UpdateRam();
            UpdateCareerInfo();
            // The career buttons' debug views are only relevant on the career detail and profile
            // screens, where IncreaseCareerLevel and DecreaseCareerLevel refresh the screen.
            view.ShowCareerDetailScreenDebugViews(topScreenController is CareerDetailScreenController
                || topScreenController is UserProfile.ProfileScreenController);
            UpdateSls();
            UpdateVideoPlayerStatus();
            UpdateLagStatus();
        }

        private void UpdateFpsCount() {
            if (fpsCounter == null) {
                return;
            }

            // Refreshes only on frames whose index is a multiple of 10, so the text stays
            // readable; e.g. 59.94 fps shows as "59.9".
            if (fpsCounter.FrameIndex % 10 == 0) {
                view.SetFps(fpsCounter.Fps.ToString("F1"));
            }
        }

        private void UpdateQualityMode() {
            if (fpsCounter == null) {
                return;
            }

            if (fpsCounter.FrameIndex % 10 != 0) {
                return;
            }

            if (graphicsQualityController == null) {
                return;
            }

            // A quality mode outside these three cases leaves the previous label unchanged.
            switch (graphicsQualityController.QualityMode) {
                case GraphicsQualityController.QualityModeEnum.LegacyQuality:
                    view.SetQualityMode("Q:Leg");
                    break;
                case GraphicsQualityController.QualityModeEnum.NewQuality:
                    view.SetQualityMode("Q:New");
                    break;
                case GraphicsQualityController.QualityModeEnum.DebugQuality:
                    view.SetQualityMode("Q:Dbg");
                    break;
            }
        }

        private void UpdateRam() {
            if (fpsCounter == null) {
                return;
            }

            // Each Profiler query has its own try block, so if one call throws, only that value
            // shows "N/A" and the other is still reported.
            if (fpsCounter.FrameIndex % 30 == 0) {
                string totalReservedMemory;
                try {
                    totalReservedMemory = Units.FormatMemory(Profiler.GetTotalReservedMemoryLong());
                }
                catch (Exception) {
                    totalReservedMemory = "N/A";
                }

                string totalAllocatedMemory;
                try {
                    totalAllocatedMemory = Units.FormatMemory(Profiler.GetTotalAllocatedMemoryLong());
                }
                catch (Exception) {
                    totalAllocatedMemory = "N/A";
                }

                view.SetRam($"A:{totalAllocatedMemory} R:{totalReservedMemory}");
            }
        }

        private void UpdateCareerInfo() {
            (double EFTPvalue, double CFTPvalue, double CIFValue) careerInfoDebugValues = (0, 0, 0);

            if (topScreenController is WorkoutTrainingScreenController) {
                var tscc = topScreenController as WorkoutTrainingScreenController;
                careerInfoDebugValues = tscc.CareerInfoDebugValues;
            }
            else if (topScreenController is TrainingScreenController) {
                var tscc = topScreenController as TrainingScreenController;
                careerInfoDebugValues = tscc.CareerInfoDebugValues;
            }

            // Values are truncated, not rounded; e.g. (250.7, 231.2, 0.853) shows "EFTP:250
            // CFTP:231  CIF:0.85".
            view.SetCareerInfo(
                careerInfoDebugValues.EFTPvalue == 0 && careerInfoDebugValues.CFTPvalue == 0 &&
                careerInfoDebugValues.CIFValue == 0
                    ? ""
                    : $"EFTP:{(int)careerInfoDebugValues.EFTPvalue}  CFTP:{(int)careerInfoDebugValues.CFTPvalue}  CIF:{careerInfoDebugValues.CIFValue:0.00}");
        }

        private void UpdateSls() {
            // The TrainingManager lookup is cached only while a training screen is on top and
            // dropped otherwise, so a new training session gets a fresh lookup.
            if (topScreenController is TrainingScreenController) {
                if (trainingManager == null) {
                    trainingManager = IoC.Get<TrainingManager>();
                }

                var routeTraining = trainingManager?.GetTraining<RouteTraining>();
                // Without a RouteTraining the flags keep their last shown state; they are cleared
                // only when a non-training screen is on top.
                if (routeTraining != null) {
                    view.ShowRealityLevelModified(routeTraining.MainRider.RealityLevelModified);
                    view.ShowRouteDistanceModified(routeTraining.MainRider.RouteDistanceModified);
                }
            }
            else {
                trainingManager = null;
                view.ShowRealityLevelModified(false);
                view.ShowRouteDistanceModified(false);
            }
        }

        public void IncreaseCareerLevel() {
            var careerManager = IoC.Get<CareerManager>();

            var careerLevels = careerManager
                .GetCareerLevels().ToList();
            var currentLevel = careerManager.GetCurrentLevel();

            // Levels are matched by Id, so the list order from GetCareerLevels decides which level
            // counts as next.
            var currentLevelIndex = careerLevels.FindIndex(l => string.Equals(l.Id, currentLevel.Id));

            // Sets overall points to the midpoint between the next two thresholds, landing inside
            // the next level; e.g. thresholds [0,100,300,600] at index 0 give (100+300)/2 = 200,
            // so 200 minus current points are added.
            if (currentLevelIndex < careerLevels.Count - 2) {
                int newPoints = (careerLevels[currentLevelIndex + 2].CareerPoints +
                                 careerLevels[currentLevelIndex + 1].CareerPoints) / 2;
                int currentPoints = careerManager.GetCareerInfo().CareerPointsOverall;
                careerManager.AddCareerPoints(newPoints - currentPoints);
            }
            else if (currentLevelIndex == careerLevels.Count - 2) {
                int newPoints = careerLevels[currentLevelIndex + 1].CareerPoints;
                int currentPoints = careerManager.GetCareerInfo().CareerPointsOverall;
                careerManager.AddCareerPoints(newPoints - currentPoints + 1);
            }

            // The screen and top bar are refreshed even when no points were added.
            if (topScreenController is CareerDetailScreenController) {
                (topScreenController as CareerDetailScreenController).UpdateCareerTest();
            }
            else if (topScreenController is UserProfile.ProfileScreenController) {
                (topScreenController as UserProfile.ProfileScreenController).RetryLoad();
            }

            UpdateTopBarCareer();
        }

        public void DecreaseCareerLevel() {
            var careerManager = IoC.Get<CareerManager>();

            var careerLevels = careerManager.GetCareerLevels().ToList();
            var currentLevel = careerManager.GetCurrentLevel();

            var currentLevelIndex = careerLevels.FindIndex(l => string.Equals(l.Id, currentLevel.Id));

            // Moves to the midpoint of the previous level; e.g. thresholds [0,100,300,600] at
            // index 2 give (100+300)/2 = 200, which lies in level 1; at index 0 nothing changes.
            if (currentLevelIndex > 0) {
                int newPoints = (careerLevels[currentLevelIndex - 1].CareerPoints + careerLevels[currentLevelIndex]
                    .CareerPoints) / 2;
                int currentPoints = careerManager.GetCareerInfo().CareerPointsOverall;
                careerManager.AddCareerPoints(newPoints - currentPoints);
            }

            if (topScreenController is CareerDetailScreenController) {
                (topScreenController as CareerDetailScreenController).UpdateCareerTest();
            }
            else if (topScreenController is UserProfile.ProfileScreenController) {
                (topScreenController as UserProfile.ProfileScreenController).RetryLoad();
            }

            UpdateTopBarCareer();
        }

        public void ShowBrazeInAppMessage() {
            var controller = FindObjectOfType<BrazeController>();
            if (controller != null) {
                controller.LogCustomEvent(BasicBrazeCustomEvent.BrazeTestEvent1);
            }
            else {
                log.Error("Unable to find BrazeAppBoyController");
            }
        }

        public void WipeBrazeData() {
            var controller = FindObjectOfType<BrazeController>();
            if (controller != null) {
                controller.DebugWipe();
            }
            else {
                log.Error("Unable to find BrazeAppBoyController");
            }
        }

        public void UpdateLagStatus() {
            // lastLagsCount is only updated while a training screen is on top, so its value
            // carries over to the next training screen.
            if (topScreenController is BaseTrainingScreenController) {
                var bTSC = topScreenController as BaseTrainingScreenController;
                int currentLagsCount = bTSC.LagMeasurer.LagsCount;
                if (currentLagsCount != lastLagsCount) {
                    view.SetLags($"{currentLagsCount} Lags");
                    // The label changes on any difference, but the signal effect fires only when
                    // the count grows, not when it drops, e.g. for a new session.
                    if (currentLagsCount > lastLagsCount) {
                        view.FireLagSignalEffect();
                    }
                }
                lastLagsCount = currentLagsCount;
            }
        }

        public void UpdateVideoPlayerStatus() {
            // The root object named "Video" in this scene is cached once found; while it is
            // missing, the scene roots are searched again every frame.
            if (videoObject == null) {
                videoObject = gameObject.scene.GetRootGameObjects().FirstOrDefault(x => x.name == "Video");
            }

            if (videoObject != null) {
                var videoPlayer = videoObject.GetComponentInChildren<IVideoPlayer>();
                if (videoPlayer == null) {
                    return;
                }

                // There are three status formats: an HLS frame provider adds hardware
                // acceleration, auto-quality and cache details, other providers show frame, target
                // and height, and other players show playback speed and quality.
                if (videoPlayer is SydenorVideoPlayer) {
                    var videoPlayerSydenor = (videoPlayer as SydenorVideoPlayer);
                    if (videoPlayerSydenor.FrameProvider is FFmpegFrameProviderHLS) {
                        var f = (videoPlayerSydenor.FrameProvider as FFmpegFrameProviderHLS);
                        var status =
                            $"{f.GetType().Name} hwAccel:{f.HWAccelerated} auto:{(f.GetQualitiesCount() > 1 && f.AutoQualityControlEnabled)} frame:{videoPlayerSydenor.CurrentFrame.ToString("0.0")} target:{videoPlayerSydenor.TargetFrame.ToString("0.0")} q:{f.FrameSize.y} cache:{f.GetCacheLoadedCount()}/${NonInterlacedFrameCache.CacheSize} prepared:{videoPlayer.Initialized}";
                        view.SetVideoStatus(status);
                    }
                    else {
                        var status =
                            $"{videoPlayerSydenor.FrameProvider.GetType().Name} frame:{videoPlayerSydenor.CurrentFrame.ToString("0.0")} target:{videoPlayerSydenor.TargetFrame.ToString("0.0")} q:{videoPlayerSydenor.FrameProvider.FrameSize.y} prepared:{videoPlayer.Initialized}";
                        view.SetVideoStatus(status);
                    }
                }
                else {
                    var status =
                        $"{videoPlayer.GetType().Name} frame:{videoPlayer.CurrentFrame.ToString("0.0")} playbackSpeed:{videoPlayer.PlaybackSpeed.ToString("0.0")} q:{videoPlayer.CurrentQuality} prepared:{videoPlayer.Initialized}";
                    view.SetVideoStatus(status);
                }
            }
            else {
                view.SetVideoStatus("No video opened");
            }
        }

        public void ShowTestNotification() {
            // Only a training screen can show notifications; on any other screen this does
            // nothing.
            if (topScreenController is BaseTrainingScreenController) {
                var ts = topScreenController as BaseTrainingScreenController;

                ts.AddBasicNotification("You are 7th, losing 25s to the lead.", "There are currently 20 riders.");
                ts.AddBasicNotification("Level up", "You're a Legend", @"https://cdn-dev.example/career/badges/CareerMainBadge__8.png", Colors.Yellow);

                // These items cover a normal segment, a very short steep one and one with a long
                // name and large values, so layout can be checked at the extremes.
                ts.TriggerLiveSegmentReadyNotification(new Sydenor.Backend.LiveSegment.Model.LiveSegmentItem { Name = "Passo Alto", Length = 1350, Ascent = 268 }, true);
                ts.TriggerLiveSegmentReadyNotification(new Sydenor.Backend.LiveSegment.Model.LiveSegmentItem { Name = "Top", Length = 25, Ascent = 1256 }, true);
                ts.TriggerLiveSegmentReadyNotification(new Sydenor.Backend.LiveSegment.Model.LiveSegmentItem { Name = "Opravdu hodne dlouhy segment i jeho nazev", Length = 111256, Ascent = 25168 }, true);

                var liveSegmentResult = new LiveSegmentResult() {
                    Name = "Passo Alto",
                    Time = new TimeSpan(0, 0, 2, 56, 540).TotalSeconds,
                    TimePr = new TimeSpan(0, 0, 2, 46, 11).TotalSeconds,
                    TimeBest = new TimeSpan(0, 0, 1, 26, 20).TotalSeconds
                };

                // The same result is sent under both connection types to compare the two
                // finished-notification variants.
                ts.SetStravaConnectionTypeDebug(LiveSegmentConnectionType.Common);
                ts.TriggerLiveSegmentFinishedNotifications(liveSegmentResult, false);
                liveSegmentResult.Name = "Opravdu hodne dlouhy segment i jeho nazev";
                ts.SetStravaConnectionTypeDebug(LiveSegmentConnectionType.Premium);
                ts.TriggerLiveSegmentFinishedNotifications(liveSegmentResult, false);

                // A personal record slower than the current time, then a missing record (NaN) with
                // a best time slower than the current time, exercise the remaining comparison
                // cases.
                liveSegmentResult.TimePr = new TimeSpan(0, 0, 2, 59, 11).TotalSeconds;
                ts.TriggerLiveSegmentFinishedNotifications(liveSegmentResult, false);
                liveSegmentResult.TimePr = double.NaN;
                liveSegmentResult.TimeBest = new TimeSpan(0, 0, 3, 16, 11).TotalSeconds;
                ts.TriggerLiveSegmentFinishedNotifications(liveSegmentResult, false);
            }
        }

        public void InitSimulator() {
            if (deviceSetManager == null) {
                deviceSetManager = IoC.Get<DeviceSetManager>();
            }

            if (deviceSetManager != null) {
                try {
                    // Converts the stored power back to a slider position by raising the mapped
                    // value to 1/1.5, the inverse of SetSimulator's exponent.
                    view.UpdateSimState(deviceSetManager.UseSimulators, deviceSetManager.SimulatorPower,
                        Mathf.Pow(
                            VTMath.Lerp(0, 0, 1000, 1, deviceSetManager.SimulatorPower), 1 / SimulatorPowerBehavior));
                }
                catch (ObjectDisposedException) {
                    deviceSetManager = null;
                    view.UpdateSimState(false, -1, -1);
                }
            }
            else {
                view.UpdateSimState(false, -1, -1);
            }
        }

        public void SwitchSimulator() {
            if (deviceSetManager == null) {
                deviceSetManager = IoC.Get<DeviceSetManager>();
            }

            if (deviceSetManager != null) {
                try {
                    // Toggles the simulator; when turning it off, the power display is reset to 0
                    // while the stored power is left as it was.
                    if (deviceSetManager.UseSimulators) {
                        deviceSetManager.UseSimulators = false;
                        view.UpdateSimState(false, 0, -1);
                        return;
                    }

                    deviceSetManager.UseSimulators = true;
                    view.UpdateSimState(true, deviceSetManager.SimulatorPower, -1);
                }
                catch (ObjectDisposedException) {
                    deviceSetManager = null;
                    view.UpdateSimState(false, -1, -1);
                }
            }
            else {
                view.UpdateSimState(false, -1, -1);
            }
        }

        public void SetSimulator(float value) {
            // Unlike the other simulator methods, no lookup happens here, so a null manager set by
            // a disposed exception stays null until InitSimulator or SwitchSimulator runs.
            if (deviceSetManager != null) {
                try {
                    if (!deviceSetManager.UseSimulators) {
                        view.UpdateSimState(false, 0, -1);
                        return;
                    }

                    // The slider value is raised to 1.5 before mapping to 0–1000, giving finer
                    // control at low power; e.g. 0.5 gives 0.3536, so power 354.
                    deviceSetManager.SimulatorPower =
                        Mathf.RoundToInt(VTMath.Lerp(0, 1000, Mathf.Pow(value, SimulatorPowerBehavior)));
                    view.UpdateSimState(true, deviceSetManager.SimulatorPower, -1);
                }
                catch (ObjectDisposedException) {
                    deviceSetManager = null;
                    view.UpdateSimState(false, -1, -1);
                }
            }
            else {
                view.UpdateSimState(false, -1, -1);
            }
        }

        void IHandle<DynamicQualityChangedMessage>.Handle(DynamicQualityChangedMessage message) {
            // A count of -1 clears the quality label instead of showing a number.
            if (message.VisibleModelCount == -1) {
                view.SetQuality(null);
            }
            else {
                view.SetQuality("R: " + message.VisibleModelCount);
            }
        }

        private void UpdateTopBarCareer() {
            if (topScreenController != null) {
                var topBar = (topScreenController.GetComponentInChildren<TopBarViewController>());
                if (topBar != null) {
                    topBar.UpdateCareerTest();
                }
            }
        }

        void IHandle<ScreenAppearedMessage>.Handle(ScreenAppearedMessage message) {
            // Messages with no screen are ignored, so the previous top screen stays in effect.
            if (message.Screen != null) {
                topScreenController = message.Screen.GetController();
            }
        }

        private void OnLowMemoryWarning() {
            view.ShowLowMemoryWarning();
        }
    }
}
