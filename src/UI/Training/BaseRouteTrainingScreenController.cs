/*
 * Drives a route training screen that shows either the video with its AR overlay or a route map,
 * and switches between them either with a zoom animation or at once. Initialize picks video when
 * it is available and otherwise builds the map; without video, the prepare check and its timeout
 * depend on the map load instead. The map is built lazily by InitMap and reports back through
 * OnMapLoadingFinish. SetViewMode, UpdateChangeViewModeAnimation and CheckPanoramaViewMode share
 * ViewMode, the map's ZoomToVideoState and the current animation, which are updated every frame.
 * The class also reacts to multiplayer connection states, builds network settings and starts app
 * updates per platform.
 */
using System;
using System.Threading;
using Caliburn.Micro;
using MPCommon;
using Sydenor.Utils;
using Sydenor.Backend.AR;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Common;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Map;
using Sydenor.UI.Update;
using PeldaRia.Utils.Clocks;
using PeldaRia.UI;
using Animations = PeldaRia.UI.Animations;
using FlashMessage = PeldaRia.UI.FlashMessage;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public abstract class BaseRouteTrainingScreenController : BaseTrainingScreenController
    {
        /// <summary>
        /// Seconds for a full zoom between map and video; SetViewMode scales it by how much of the
        /// zoom is still left to travel.
        /// </summary>
        protected const float ChangeViewModeAnimationDuration = 0.6f;

        /// <summary>
        /// Seconds, counted from the InitMap timestamp, after which a map-only screen reports its
        /// prepare step as timed out.
        /// </summary>
        private const float PrepareMapTimeout = 20f;
        private AppVersionManager updater;
        private FeatureManager featureManager;

        protected EventManager eventManager;
        protected NetworkControllerWatch networkController;
        protected RouteMapController map;

        protected Animations.FloatAnimation changeViewModeAnimation;
        /// <summary>
        /// Starts as NotStarted, the enum's first value; OnMapLoadingStart sets InProgress and the
        /// map's loaded callback sets Done.
        /// </summary>
        protected MapLoadingStatus mapLoadingStatus;
        /// <summary>
        /// Stays null until the first InitMap call, so CheckPreparedTimeout cannot report a timeout
        /// before the map build has started.
        /// </summary>
        private TimeSpan? startInitMapTimestamp;

        /// <summary>
        /// When true, SetViewMode tweens the zoom between map and video; when false, it switches
        /// cameras at once.
        /// </summary>
        protected abstract bool AnimateViewModeChange();

        private BaseRouteTrainingScreen Screen => screen as BaseRouteTrainingScreen;

        protected bool IsMultiLap => settings.IsMultiLap();

        protected bool EventMode => settings.IsEventMode();

        public TrainingViewMode ViewMode { get; private set; }

        /// <summary>
        /// The button is hidden on map-only screens, where there is no video to switch to, and
        /// while the map is loading.
        /// </summary>
        protected virtual bool ShouldHideChangeViewModeButton =>
            !VideoAvailable || mapLoadingStatus == MapLoadingStatus.InProgress;

        /// <summary>
        /// Frames are counted for analytics only while the video view is shown.
        /// </summary>
        protected override bool ShouldUpdateAnalyticsFpsCounter =>
            base.ShouldUpdateAnalyticsFpsCounter
            && ViewMode == TrainingViewMode.Video;

        protected override void Awake()
        {
            base.Awake();
            eventManager = IoC.Get<EventManager>();
            featureManager = IoC.Get<FeatureManager>();
            updater = IoC.Get<AppVersionManager>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
        }

        public override void Initialize(TrainingScreenSettings settings, CancellationToken ct, Action<TrainingPreparedResult> prepareFinished)
        {
            base.Initialize(settings, ct, prepareFinished);
            UpdateChangeViewButtonVisibility();

            // Without video, the map is built straight away with analytics off, because the user
            // did not ask for it.
            if (VideoAvailable)
            {
                ShowVideo();
            }
            else
            {
                ShowMap(false);
            }
        }

        /// <summary>
        /// If the map is not built yet, this only starts loading it; the switch to map view then
        /// happens in OnMapLoadingFinish. Pass false for switches the user did not trigger.
        /// </summary>
        public void ShowMap(bool reportAnalytics = true)
        {
            if (map == null)
            {
                InitMap();
            }

            if (mapLoadingStatus == MapLoadingStatus.Done)
            {
                SetViewMode(TrainingViewMode.Map);
            }

            if (reportAnalytics)
            {
                trainingAnalytics.SetMapShowedByUser();
            }
        }

        public void ShowVideo()
        {
            SetViewMode(TrainingViewMode.Video);
        }

        public override void Close()
        {
            base.Close();
            // Runs after the base close; DestroyMap returns at once when there is no map.
            DestroyMap();
        }

        protected override void InitVideo()
        {
            base.InitVideo();
            // Multi-lap rides pass the event's lap count and the route's lap length to the video.
            if (video != null && IsMultiLap)
            {
                video.SetMultiLap(settings.EventData.Laps, settings.Route.RouteInfo.LapLength);
            }
        }

        protected override void InitAR()
        {
            base.InitAR();
            if (arController != null)
            {
                // Online race mode is on only for events that are not group rides; the leader id
                // is -1 when there is no group ride.
                arController.OnlineRaceMode = settings.EventData != null && settings.GroupRide == null;
                arController.GroupLeaderUserId = settings.GroupRide?.LeaderId ?? -1;
                if (settings.EventData == null)
                {
                    // Idle animations are locked when the ride has no event data.
                    arController.LockIdleAnimations = true;
                }

                if (IsMultiLap)
                {
                    arController.SetMultiLap(settings.EventData.Laps, settings.Route.RouteInfo.LapLength);
                }
            }
        }

        protected virtual void InitMap()
        {
            // The guard stops a second call from creating a second map object or resetting the
            // timeout clock.
            if (map != null)
            {
                return;
            }

            startInitMapTimestamp = Clock.Now;

            GameObject obj = new GameObject("Map");
            obj.layer = 8;

            // OnMapLoadingStart must run after map is assigned because it reads map.UnityCamera.
            // The loaded callback is set before Initialize and SetData run.
            map = obj.AddComponent<RouteMapController>();
            OnMapLoadingStart();
            map.MapLoadedAction = OnMapLoadingFinish;
            map.GroupLeaderUserId = settings.GroupRide?.LeaderId ?? -1;
            map.Initialize(updateResolver, screen);
            map.SetData(settings.Route);
        }

        protected void DestroyMap()
        {
            if (map == null)
            {
                return;
            }

            // Data is cleared and the controller deinitialized before its object is destroyed;
            // setting map to null lets a later ShowMap build a fresh one.
            map.SetData(null);
            map.DeInitialize();
            UnityEngine.Object.Destroy(map.gameObject);
            map = null;
        }

        protected virtual void OnMapLoadingStart()
        {
            mapLoadingStatus = MapLoadingStatus.InProgress;
            // With video, the loading indicator is shown and the map camera turned off, so the
            // video stays on screen; a map-only screen keeps the map camera on.
            if (VideoAvailable)
            {
                Screen.ShowMapLoading = true;
                map.UnityCamera.enabled = false;
            }

            UpdateChangeViewButtonVisibility();
        }

        /// <summary>
        /// Once loading finishes, the view always switches to the map, even if video was showing.
        /// </summary>
        protected virtual void OnMapLoadingFinish()
        {
            mapLoadingStatus = MapLoadingStatus.Done;
            Screen.ShowMapLoading = false;
            SetViewMode(TrainingViewMode.Map);
            UpdateChangeViewButtonVisibility();
        }

        protected override void Update()
        {
            base.Update();
            // The animation is advanced first: it sets changeViewModeAnimation to null when
            // finished, so CheckPanoramaViewMode resumes in that same frame.
            UpdateChangeViewModeAnimation();
            CheckPanoramaViewMode();
            if (arController != null)
            {
                BaseRouteTrainingScreen routeScreen = (BaseRouteTrainingScreen)screen;
                routeScreen.SetActiveVideoControlMode(arController.VideoControlMode);
                routeScreen.VideoModePanoLoadingInprogress = arController.AutoPanoramaLoadingInProgress;
            }
        }

        protected override bool CheckPrepared()
        {
            if (VideoAvailable)
            {
                return base.CheckPrepared();
            }

            // Without video, the screen counts as prepared once the map has loaded.
            return mapLoadingStatus == MapLoadingStatus.Done;
        }

        protected override bool CheckPreparedTimeout()
        {
            if (VideoAvailable)
            {
                return base.CheckPreparedTimeout();
            }

            // Example: if InitMap ran at 100 s on the clock, this becomes true once more than 120
            // s have passed.
            return startInitMapTimestamp != null && Clock.SecondsSince(startInitMapTimestamp.Value) >
                   PrepareMapTimeout;
        }

        private void SetViewMode(TrainingViewMode value)
        {
            // Setting the mode it already has does nothing, so no animation restarts and the
            // button icon is not refreshed.
            if (value == ViewMode)
            {
                return;
            }

            ViewMode = value;

            if (AnimateViewModeChange())
            {
                // The map is shown first in both directions so it stays visible during the tween;
                // when going to video, the video camera turns on only in DoShowVideo, once the
                // animation completes.
                DoShowMap();

                if (ViewMode == TrainingViewMode.Video)
                {
                    // Example: from a zoom of 0.25 the tween runs (1 - 0.25) * 0.6 = 0.45 s up to
                    // 1. With no map it starts at 1, so the duration is 0.
                    float from = map != null ? map.ZoomToVideoState : 1f;
                    float duration = (1 - from) * ChangeViewModeAnimationDuration;
                    changeViewModeAnimation = new Animations.FloatAnimation(from, 1f, duration, DoShowVideo);
                    bte.IsMapView = false;
                }
                else if (ViewMode == TrainingViewMode.Map)
                {
                    float to = map != null ? map.ZoomToVideoState : 0f;
                    // Example: from a zoom of 0.5 the tween runs 0.5 * 0.6 = 0.3 s down to 0.
                    // There is no completion action, because DoShowMap has already run.
                    var duration = to * ChangeViewModeAnimationDuration;
                    changeViewModeAnimation = new Animations.FloatAnimation(to, 0f, duration);
                    bte.IsMapView = true;
                }
            }
            else
            {
                if (ViewMode == TrainingViewMode.Video)
                {
                    DoShowVideo();
                    if (map != null)
                    {
                        // On an instant switch the zoom is set to the end value, so a later
                        // animated switch starts from the right point.
                        map.ZoomToVideoState = 1f;
                    }

                    bte.IsMapView = false;
                }
                else if (ViewMode == TrainingViewMode.Map)
                {
                    DoShowMap();
                    if (map != null)
                    {
                        map.ZoomToVideoState = 0f;
                    }

                    bte.IsMapView = true;
                }
            }

            // Auto panorama is not kept in map view: the video mode buttons are hidden and control
            // falls back to Front.
            if (ViewMode == TrainingViewMode.Map && arController != null &&
                arController.VideoControlMode == VideoControlMode.AutoPanorama)
            {
                ((BaseRouteTrainingScreen)screen).ShowVideoModeButtons = false;
                SetVideoControlMode(VideoControlMode.Front);
            }

            Screen.UpdateChangeViewButtonIcon(ViewMode);
        }

        private void DoShowMap()
        {
            if (map != null)
            {
                map.UnityCamera.enabled = true;
                map.gameObject.SetActive(true);
            }

            if (video != null)
            {
                video.UnityCamera.enabled = false;
            }

            if (arController != null)
            {
                arController.AllowPanorama = false;
            }
        }

        private void DoShowVideo()
        {
            if (map != null)
            {
                map.UnityCamera.enabled = false;
                map.gameObject.SetActive(false);
            }

            if (video != null)
            {
                video.UnityCamera.enabled = true;
            }

            if (arController != null)
            {
                // Panorama is allowed again only if the user's remote settings allow it; DoShowMap
                // always turns it off.
                arController.AllowPanorama = userManager.GetRemoteSettings().AllowPanorama;
            }
        }

        private void UpdateChangeViewButtonVisibility()
        {
            Screen.SetChangeViewModeButtonVisible(!ShouldHideChangeViewModeButton);
        }

        protected NetworkControllerSetting GetNetworkControllerSettings(MultiplayerServerInfo serverInfo)
        {
            // A non-null DebugMpEndpoint overrides the server's connection string. Event preset
            // ids take precedence over group ride ones, and the client app id joins the platform
            // and app version with "//".
            return new NetworkControllerSetting
            {
                Trajectory = trajectory,
                RouteId = RouteData.Id,
                MpClientAppId = $"{PlatformMethods.GetPlatform()}//{Application.version}",

                MpEndPointUrl = AppConfig.DebugMpEndpoint ?? serverInfo.ConnectionString,
                ConnectionLimitation = serverInfo.ConnectionLimitation,

                ForceMalePresetId = settings.EventData?.ForcePresetMaleId ?? settings.GroupRide?.ForcePresetMaleId,
                ForceFemalePresetId =
                    settings.EventData?.ForcePresetFemaleId ?? settings.GroupRide?.ForcePresetFemaleId,
            };
        }

        protected void UpdateChangeViewModeAnimation()
        {
            if (changeViewModeAnimation == null)
            {
                return;
            }

            // Completed is called once, then the animation is cleared; while it is still running,
            // the map zoom follows its current value each frame.
            if (changeViewModeAnimation.IsFinished)
            {
                changeViewModeAnimation.Completed?.Invoke();
                changeViewModeAnimation = null;
            }
            else if (map != null)
            {
                map.ZoomToVideoState = (float)changeViewModeAnimation.GetValue();
            }
        }

        private void CheckPanoramaViewMode()
        {
            if (arController == null)
            {
                return;
            }

            // The culling mask is left alone while a switch animation is running.
            if (changeViewModeAnimation != null)
            {
                // camera animation in progress
                return;
            }

            if (ViewMode == TrainingViewMode.Video && video != null)
            {
                if (arController.SelectedPanorama != null)
                {
                    // A culling mask of 0 makes the video camera draw nothing while a panorama is
                    // selected.
                    video.UnityCamera.cullingMask = 0;
                }
                else
                {
                    video.UnityCamera.cullingMask = 512;
                }
            }
        }

        protected void NetworkController_ConnectionStateChanged(ClientState state)
        {
            if (UIMpClientStateHelper.ShouldLogStateChange(state))
            {
                log.Warn($"Network connection refused reason:{state}");
            }

            if (state == ClientState.DisconnectedByNetwork)
            {
                // Example: if the last network disconnect was 10 s ago, the state is not shown;
                // after 45 s the flash message appears.
                TimeSpan timeSinceDisconnect = DateTime.UtcNow.Subtract(networkController.LastNetworkDisconnectTimestamp);
                if (timeSinceDisconnect.TotalSeconds > 30)
                {
                    ShowMpClientStateMessage(state);
                }
            }
            else if (state == ClientState.ServerRefusedOldClient)
            {
                // In event mode an outdated client gets the update dialog instead of a flash
                // message.
                if (EventMode)
                {
                    (screen as BaseRouteTrainingScreen).ShowUpdateRequiredDialog();
                    return;
                }

                ShowMpClientStateMessage(state);
            }
            else if (UIMpClientStateHelper.ShouldShowFlashMessage(state))
            {
                ShowMpClientStateMessage(state);
            }
        }

        private static void ShowMpClientStateMessage(ClientState state)
        {
            // Shown as an error at the bottom of the screen for 6 seconds.
            FlashMessageFactory
                .Create(text: UIMpClientStateHelper.UIMessageString(state), 
                    type: FlashMessage.FlashMessageType.Error,
                    location:  FlashMessage.FlashMessageLocation.Bottom,
                    timeout: 6.0f)
                .Show();
        }

        public void UpdateApp()
        {
            // Close runs first, so the map is destroyed before any update screen is pushed or a
            // store page opens.
            Close();
            // Desktop builds update inside the app; mobile builds open a store page, and the
            // IsLorvavoApp build does neither.
            if (BuildConfig.IsOsx || BuildConfig.IsWin)
            {
                UpdateScreen screen = UIRect.Create<UpdateScreen>(name: null);
                ScreensController.Push(screen);
                updater.UpdateApp();
            }
            else if (!BuildConfig.IsLorvavoApp)
            {
                if (BuildConfig.IsAndroid)
                {
                    HandleAndroidUpdate(updater.UpdateInfo);
                }
                else if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
                {
                    HandleIOsTvOsUpdate(updater.UpdateInfo);
                }
            }
        }

        private void HandleAndroidUpdate(VersionUpdateInfo updateInfo)
        {
            // The Android and iOS/tvOS handlers differ only in their fallback address; a null
            // update info passes a null market URL.
            OpenMarketWithFallback(
                marketUrl: updateInfo?.Url, 
                fallbackUrl: "https://store.example/android", 
                exceptionMessage: "Unable to navigate to update page");
        }

        private void HandleIOsTvOsUpdate(VersionUpdateInfo updateInfo)
        {
            OpenMarketWithFallback(
                marketUrl: updateInfo?.Url, 
                fallbackUrl: "https://store.example/ios", 
                exceptionMessage: "Unable to navigate to update page");
        }

        /// <summary>
        /// Tries the market URL and, if that throws, the fallback URL; if both throw, it shows an
        /// error flash and logs a warning.
        /// </summary>
        private void OpenMarketWithFallback(string marketUrl, string fallbackUrl, string exceptionMessage)
        {
            try
            {
                Application.OpenURL(marketUrl);
            }
            catch (Exception)
            {
                try
                {
                    Application.OpenURL(fallbackUrl);
                }
                catch (Exception)
                {
                    FlashMessageFactory.CreateError(exceptionMessage, FlashMessage.FlashMessageLocation.Bottom, 6.0f).Show();
                    log.Warn("Unable to navigate to store nor web");
                }
            }
        }

        public void SetVideoControlMode(VideoControlMode controlMode)
        {
            // Does nothing on screens without an AR controller.
            if (arController == null)
            {
                return;
            }

            arController.SetVideoControlMode(controlMode);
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

            // A screenshot is taken only in video view with AR and no panorama selected, so it
            // shows the AR scene.
            if (arController == null || ViewMode != TrainingViewMode.Video ||
                arController.SelectedPanorama != null)
            {
                return;
            }

            if (WarmUpOrCoolDownActive())
            {
                return;
            }

            Texture2D screenshot = screenshotMaker.TakeScreenshot(arController);
            // A null screenshot leaves LevelUpScreenshot as it was.
            if (screenshot != null)
            {
                LevelUpScreenshot = (screenshot, levelChangedInfo);
            }
        }

        /// <summary>
        /// Returns false by default, so warm-up and cool-down never block screenshots unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual bool WarmUpOrCoolDownActive() 
        { 
            return false; 
        }
        
        protected enum MapLoadingStatus
        {
            NotStarted,
            InProgress,
            Done
        }
    }
}
