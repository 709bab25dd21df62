/*
 * Runs the augmented-reality layer drawn over a route video: 3D rider models, lightweight
 * placeholder objects, floating name and power labels, live-segment ground markers and panorama
 * views. Awake resolves services from the IoC container, and Initialize must then bind the route
 * video, AR data and trajectory before the first Update, because Update reads RouteVideo, Route
 * and trajectory. Riders arrive through a RidersUpdateResolver into the riders map. Each frame,
 * Update copies rider state onto their lane objects and then rebuilds which riders are shown as
 * models or labels; after that it updates lean, lighting and panoramas. LateUpdate positions the
 * labels every frame, and two InvokeRepeating timers refresh label values and occlusion-based
 * label visibility.
 */
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.AR.RiderTitle;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Training;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.Video;
using static Sydenor.Utils.Units;
using PeldaRia.AR;
using PeldaRia.AR.Objects;
using PeldaRia.Assetbundles;
using PeldaRia.Configurations;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.Video.SydenorVideoPlayer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.UI.AR
{
    public class TrainingARController: ARLaneObjectsController, IHandle<UserSettingsChangedMessage>
    {

        public const int MinimumVisibleRiderModels = 20;

        public const int MaximumVisibleRiderModels = 100;

        public const int DefaultVisibleModelsLimit = 20;

        private int visibleModelsLimit = DefaultVisibleModelsLimit;

        /// <summary>
        /// Any value written here is clamped to
        /// MinimumVisibleRiderModels..MaximumVisibleRiderModels. For example, setting 5 stores 20
        /// and setting 150 stores 100. UpdateVisibleRiders reads it to cap how many nearby riders
        /// get a full 3D model.
        /// </summary>
        public int VisibleModelsLimit
        {
            get { return visibleModelsLimit; }
            set { visibleModelsLimit = Mathf.Clamp(value, MinimumVisibleRiderModels, MaximumVisibleRiderModels); }
        }

        /// <summary>
        /// Changed only through SetVideoControlMode, which may replace the requested mode and then
        /// publishes the result to the app-state provider.
        /// </summary>
        public VideoControlMode VideoControlMode { get; private set; }

        /// <summary>
        /// Distance within which a rider's value view (power label) is shown. UpdatePanorama also
        /// uses it as the lower clamp for the panorama camera's field of view.
        /// </summary>
        public const float MaxValueViewVisibleDistance = 30f;
        /// <summary>
        /// Seconds between automatic camera switches, counted down by
        /// UpdateAutoCameraModeSwitchCounter: the long interval follows a switch to Front, and the
        /// short one follows Rear or AutoPanorama.
        /// </summary>
        public const float AutoCameraModeSwitchLongInterval = 80f;
        public const float AutoCameraModeSwitchShortInterval = 15f;

        public const float StandingPedalingPowerThreshold = 1.0f;

        /// <summary>
        /// Local scale of the scene's UIController, captured in Awake. UpdateRiderTitles multiplies
        /// it into every label's scale so world-space labels match the UI scale.
        /// </summary>
        private Vector3 uiScale;

        /// <summary>
        /// The UI's own light, disabled in Start while this controller lights the riders, and
        /// re-enabled in OnDestroy.
        /// </summary>
        private Light uiLight;

        /// <summary>
        /// Lane object (model or placeholder) of the followed rider. CreateRiderModel and
        /// CreateRiderObject set it, and DestroyRider clears it when that object is destroyed.
        /// </summary>
        private ARLaneObject mainRiderObject;
        /// <summary>
        /// Every known route rider keyed by rider id; this is the data source for all per-rider
        /// loops. The label maps below and the base class's riderObjects use the same ids. Entries
        /// are added by AddRider and removed by RemoveRider or ClearARContent.
        /// </summary>
        private Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>();
        private Dictionary<int, UIRect> riderNameViews = new Dictionary<int, UIRect>();
        private Dictionary<int, RiderValueView> riderValueViews = new Dictionary<int, RiderValueView>();
        /// <summary>
        /// Rebuilt from scratch on each UpdateVisibleRiders pass: the riders chosen this frame,
        /// each marked to be shown either as a full model or as a label-only placeholder.
        /// </summary>
        private readonly Dictionary<int, VisibleRiderItem> visibleRiders = new Dictionary<int, VisibleRiderItem>();
        /// <summary>
        /// Start and finish ground labels created by SetLiveSegments. IsArObjectActive looks them
        /// up here so it can hide them while live segments are disabled.
        /// </summary>
        private readonly HashSet<ARObject> liveSegmentsArObjects = new HashSet<ARObject>();

        public string RenderedRiderGOName { get; set; }

        private ARManager arManager;

        private IUserManager userManager;

        private IEventAggregator messenger;

        /// <summary>
        /// True from the moment an auto panorama is chosen for loading until it is shown, fails or
        /// is aborted; UpdatePanorama clears loadingAutoPanorama at each of those points.
        /// </summary>
        public bool AutoPanoramaLoadingInProgress
        {
            get => loadingAutoPanorama != null;
        }

        protected IAssetInstanceManager assetManager;
        protected IAvatarInfoManager avatarInfoManager;

        /// <summary>
        /// Total entries (models plus label-only riders) UpdateVisibleRiders may keep: the model
        /// limit plus ten, so 30 with the default limit of 20.
        /// </summary>
        public int VisibleRiderTitlesLimit
        {
            get { return VisibleModelsLimit + 10; }
        }

        /// <summary>
        /// Number of riders given a full model in the last UpdateVisibleRiders pass.
        /// </summary>
        public int VisibleModels { get; private set; }

        public bool OnlineRaceMode { get; set; }

        public bool InWarmUp { get; set; }

        private ISignalRAppStateProvider signalRAppStateProvider;
        
        public RouteVideo RouteVideo { get; private set; }

        /// <summary>
        /// Source of rider add/remove events. Kept so OnDestroy can detach the handlers attached in
        /// SetUpdateResolver.
        /// </summary>
        private RidersUpdateResolver updateResolver;

        public RiderCameraDistance RiderCameraDistance { get; set; }

        public PowerUnit PowerUnit { get; set; }

        public bool AllowPanorama { get; set; }

        public bool LiveSegmentsEnabled { get; private set; }
        public bool RiderLabelsEnabled { get; private set; }

        private Light arLight;

        private bool paused;

        /// <summary>
        /// Route trajectory supplied by Initialize; Update samples it for each rider's slope.
        /// </summary>
        private Trajectory trajectory;

        /// <summary>
        /// Manually placed panoramas and the auto-panorama set (from Panoramas20), each sorted by
        /// frame in SetData so FirstOrDefault lookups find the earliest matching frame.
        /// </summary>
        private List<ARPanoramaData> panoramas = new List<ARPanoramaData>();
        private List<ARPanoramaData> autoPanoramas = new List<ARPanoramaData>();

        /// <summary>
        /// Asset bundle holding the current manual panorama texture. It is unloaded and nulled by
        /// HidePanorama and unloaded in OnDestroy.
        /// </summary>
        private AssetBundle downloadedPanoramaAsset;

        private Texture2D seletedPanoramaTexture;

        private Vector3 panoCameraEulerAngles = Vector3.zero;

        /// <summary>
        /// Rotation animation used to turn the panorama camera smoothly when the followed rider
        /// changes. It is reset when a manual panorama is first shown.
        /// </summary>
        private QuaternionAnimation panoRatationAnim;

        private IRouteRider panoLastTarget;

        /// <summary>
        /// Snapshot of the riders visible when a panorama view started, together with the id of the
        /// followed rider it was taken for (-1 when none). While it is set, UpdateVisibleRiders
        /// considers only these riders.
        /// </summary>
        private List<IRouteRider> panoramaRiders;
        private int panoramaRidersPivotId;

        /// <summary>
        /// First rider seen at the finish during the Update loop. In online race mode only this
        /// rider's renderer plays the win animation.
        /// </summary>
        private IRouteRider firstRiderInFinish;

        public bool HasPanorama
        {
            get => panoramas.Count > 0;
        }

        /// <summary>
        /// Auto-panorama loading runs in stages, advanced by UpdatePanorama at most one stage per
        /// frame. A panorama is chosen (loadingAutoPanorama), its file is fetched
        /// (loadingAutoPanoramaTask), the bundle is opened (autoPanoCreateRequest) and its assets
        /// are read (autoPanoLoadRequest). The result then becomes loadedAutoPanorama with
        /// loadedAutoPanoramaAssetBundle.
        /// </summary>
        private ARPanoramaData loadingAutoPanorama;
        private ARPanorama loadedAutoPanorama;

        private AssetBundle loadedAutoPanoramaAssetBundle;

        private Task<string> loadingAutoPanoramaTask;

        private AssetBundleCreateRequest autoPanoCreateRequest;

        private AssetBundleRequest autoPanoLoadRequest;

        private AssetBundle loadingAutoPanoAssetBundle;

        /// <summary>
        /// Frames of lead time: a manual panorama becomes the candidate this many frames before its
        /// rear visibility window opens, so its bundle and texture can load before it is shown.
        /// </summary>
        private const int PanoramaPreloadTime = 90;

        public int GroupLeaderUserId { get; set; }

        public bool LockIdleAnimations { get; set; }

        /// <summary>
        /// Starts at the long interval, so the first automatic camera switch comes after 80 seconds
        /// of counted time. The mode counter picks the next step in the six-step cycle.
        /// </summary>
        private float autoCameraSwitchTimeCounter = AutoCameraModeSwitchLongInterval;
        private int autoCameraSwitchModeCounter;

        public const float LockIdleAnimationsInterval = 45f;
        /// <summary>
        /// Resource paths and name prefixes for the live-segment start and finish ground labels
        /// built by CreateLiveSegmentGroundLabel.
        /// </summary>
        private const string LiveSegmentStartPrefabPath = "Models/Strava/pref_sls_start";
        private const string LiveSegmentFinishPrefabPath = "Models/Strava/pref_sls_finish";
        private const string LiveSegmentStartNamePrefix = "LiveSegmentStart";
        private const string LiveSegmentFinishNamePrefix = "LiveSegmentFinish";

        public IBuildConfig BuildConfig { get; private set; }

        /// <summary>
        /// Reads from Route, giving 0 before a route is set. Writing updates both the route and the
        /// video player control, each only when it exists.
        /// </summary>
        public int VideoFrameOffset
        {
            get
            {
                if (Route == null)
                {
                    return 0;
                }
                return Route.VideoFrameOffset;
            }
            set
            {
                if (Route != null)
                {
                    Route.VideoFrameOffset = value;
                }
                if (RouteVideo != null && RouteVideo.VideoPlayerControl != null)
                {
                    RouteVideo.VideoPlayerControl.VideoFrameOffset = value;
                }
            }
        }

        /// <summary>
        /// Ignores a request for the current mode. Without the 360 version, any mode is forced to
        /// Front. Every accepted call restarts the auto-switch timer at the long interval.
        /// AutoPanorama leaves the player's IntendedRear as it was, so the video keeps its
        /// direction while the panorama is shown. The final mode is reported to the app-state
        /// provider when one was resolved.
        /// </summary>
        public void SetVideoControlMode(VideoControlMode mode)
        {
            if (mode == VideoControlMode)
                return;

            if (AR360Version == false)
                mode = VideoControlMode.Front;

            VideoControlMode = mode;
            autoCameraSwitchTimeCounter = AutoCameraModeSwitchLongInterval;

            if (mode != VideoControlMode.AutoPanorama)
            {
                RouteVideo.VideoPlayer.IntendedRear = mode == VideoControlMode.Rear;
            }

            signalRAppStateProvider?.SetVideoControlModeState(VideoControlMode);
        }

        /// <summary>
        /// Counts down by dTime; once the timer drops below zero and the mode is not AutoPanorama,
        /// it advances a six-step cycle. Counter values 1 and 5 go Rear for 15 s, values 2, 4 and 0
        /// go Front for 80 s, and value 3 goes AutoPanorama for 15 s. While in AutoPanorama this
        /// method does nothing. UpdatePanorama returns to Front once the timer has run out and a
        /// new panorama would be needed.
        /// </summary>
        public void UpdateAutoCameraModeSwitchCounter(float dTime)
        {
            autoCameraSwitchTimeCounter -= dTime;
            if (autoCameraSwitchTimeCounter < 0 && VideoControlMode != VideoControlMode.AutoPanorama)
            {
                autoCameraSwitchModeCounter++;
                switch (autoCameraSwitchModeCounter % 6)
                {
                    case 0:
                    case 2:
                    case 4:
                        SetVideoControlMode(VideoControlMode.Front);
                        autoCameraSwitchTimeCounter = AutoCameraModeSwitchLongInterval;
                        break;
                    case 1:
                    case 5:
                        SetVideoControlMode(VideoControlMode.Rear);
                        autoCameraSwitchTimeCounter = AutoCameraModeSwitchShortInterval;
                        break;
                    case 3:
                        SetVideoControlMode(VideoControlMode.AutoPanorama);
                        autoCameraSwitchTimeCounter = AutoCameraModeSwitchShortInterval;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The scene must contain a UIController, since its transform and light are read without a
        /// null check. Services are resolved from the IoC container before the message subscription
        /// so that Handle can use userManager.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // A depth of -1 makes Unity render the panorama camera before cameras with a higher
            // depth.
            PanoramaCamera.depth = -1f;

            var uiController = FindObjectOfType<UIController>();
            uiScale = uiController.transform.localScale;
            uiLight = uiController.GetComponentInChildren<Light>();

            arManager = IoC.Get<ARManager>(null);
            userManager = IoC.Get<IUserManager>(null);
            messenger = IoC.Get<IEventAggregator>(null);
            BuildConfig = IoC.Get<IBuildConfig>(null);
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>(null);
            assetManager = IoC.Get<IAssetInstanceManager>(null);
            avatarInfoManager = IoC.Get<IAvatarInfoManager>(null);

            // Delivers UserSettingsChangedMessage to Handle on the UI thread; OnDestroy
            // unsubscribes.
            messenger.SubscribeBeginOnUIThread(this);
        }

        /// <summary>
        /// routeVideo, arData and trajectory must be non-null, and arRoute is checked in SetData.
        /// RouteVideo must be assigned before SetData, because SetData reads the video player
        /// control's sync source. After the route is set, the frame offset is 2 for the custom
        /// video player and 4 in the 360 version, the latter taking precedence. Overtaking
        /// distance, live-segment and label settings are then taken from the user's remote
        /// settings.
        /// </summary>
        public void Initialize(RouteVideo routeVideo, ARData arData, Trajectory trajectory, ARRoute arRoute)
        {
            if (routeVideo == null)
            {
                throw new ArgumentNullException(nameof(routeVideo));
            }
            if (arData == null)
            {
                throw new ArgumentNullException(nameof(arData));
            }
            if (trajectory == null)
            {
                throw new ArgumentNullException(nameof(trajectory));
            }

            RouteVideo = routeVideo;
            this.trajectory = trajectory;

            videoPlayer = RouteVideo.VideoPlayer;
            UnityCamera = RouteVideo.UnityCamera;

            SetData(arData, arRoute);

            if (videoPlayer is SydenorVideoPlayer)
            {
                VideoFrameOffset = 2;
            }

            if (AR360Version)
            {
                VideoFrameOffset = 4;
            }

            // Copies the route's offset to the player control even when neither branch above set
            // it, so both agree.
            RouteVideo.VideoPlayerControl.VideoFrameOffset = Route.VideoFrameOffset;

            OvertakingThreshold = (float)userManager.GetRemoteSettings().GetOvertakingDistance();

            LiveSegmentsEnabled = LiveSegmentsController.IsLiveSegmentsEnabled(userManager.GetRemoteSettings());
            // Labels default to enabled when the user manager or its remote settings are
            // unavailable.
            RiderLabelsEnabled = userManager?.GetRemoteSettings()?.AreRiderLabelsEnabled() ?? true;
        }

        /// <summary>
        /// RiderMaxSpeed is set after base.Start. A dedicated directional light is then created,
        /// pointing straight down (90° about X) and parented to this controller. Shadows are hard
        /// at half strength on iOS and tvOS and soft at full strength elsewhere; UpdateBackLight
        /// later changes direction and strength per frame. The two repeating timers refresh label
        /// values every 0.5 s and label occlusion every 1 s, starting at once.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            RiderMaxSpeed = 20f;

            var arLightGameObject = new GameObject("ARLight");
            arLightGameObject.layer = gameObject.layer;
            arLightGameObject.transform.SetParent(transform);

            arLight = arLightGameObject.AddComponent<Light>();
            arLight.type = LightType.Directional;
            arLight.transform.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);

            if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
            {
                arLight.shadows = LightShadows.Hard;
                arLight.shadowStrength = 0.5f;
            }
            else
            {
                arLight.shadows = LightShadows.Soft;
                arLight.shadowStrength = 1f;
            }

            // Only objects on layer 9 receive this light; riders and labels are put on
            // CullingLayers.AvatarRider.
            arLight.cullingMask = 1 << 9; //AvatarRiderLayer

            if (uiLight != null)
            {
                uiLight.enabled = false;
            }
            
            InvokeRepeating(nameof(UpdateRiderTitlesValues), 0f, 0.5f);
            InvokeRepeating(nameof(UpdateRiderTitlesVisibility), 0f, 1f);
        }

        /// <summary>
        /// Releases what this controller owns: the message subscription, custom AR models (started
        /// without waiting), the manual and auto panorama bundles (unloaded with their loaded
        /// objects), the resolver event handlers, and the disabled UI light.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            messenger.Unsubscribe(this);

            ReleaseCustomModels();

            if (downloadedPanoramaAsset != null)
            {
                downloadedPanoramaAsset.Unload(true);
            }

            if (loadedAutoPanoramaAssetBundle != null)
            {
                loadedAutoPanoramaAssetBundle.Unload(true);
            }

            if (updateResolver != null)
            {
                updateResolver.RiderAdded -= UpdateResolver_RiderAdded;
                updateResolver.RiderRemoved -= UpdateResolver_RiderRemoved;
            }

            if (uiLight != null)
            {
                uiLight.enabled = true;
            }
        }

        /// <summary>
        /// Subscribes to add/remove events first and then adds the riders the resolver already
        /// holds. AddRider ignores ids already present, so a rider that arrives both ways is stored
        /// once. Only the riders map is filled; models and labels are created later by
        /// UpdateRidersVisibility.
        /// </summary>
        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
            updateResolver.RiderAdded += UpdateResolver_RiderAdded;
            updateResolver.RiderRemoved += UpdateResolver_RiderRemoved;

            // Add riders that were added before the update resolver was connected
            foreach (var rider in updateResolver.SortedRiders)
            {
                AddRider(rider);
            }
        }

        /// <summary>
        /// A null list is ignored. Each segment gets a start label at its start distance and a
        /// finish label at its end distance, each named with its prefix and the segment id; both
        /// are tracked so they can be hidden while live segments are off.
        /// </summary>
        public void SetLiveSegments(List<Sydenor.Backend.Training.LiveSegment.TrainingLiveSegment> liveSegments)
        {
            if (liveSegments == null)
            {
                return;
            }

            foreach (var liveSegment in liveSegments)
            {
                var startArObject = CreateLiveSegmentGroundLabel(
                    LiveSegmentStartPrefabPath,
                    (float)liveSegment.StartDistance,
                    $"{LiveSegmentStartNamePrefix}_{liveSegment.Data.SegmentId}");

                liveSegmentsArObjects.Add(startArObject);

                var finishArObject = CreateLiveSegmentGroundLabel(
                    LiveSegmentFinishPrefabPath,
                    (float)liveSegment.EndDistance,
                    $"{LiveSegmentFinishNamePrefix}_{liveSegment.Data.SegmentId}");

                liveSegmentsArObjects.Add(finishArObject);
            }
        }

        /// <summary>
        /// arRoute must be non-null. The route and sync source are set before the AR objects, which
        /// convert distances to frames through videoSync. Both panorama lists are appended in
        /// ascending frame order.
        /// </summary>
        private void SetData(ARData arData, ARRoute arRoute)
        {
            if (arData == null)
            {
                throw new ArgumentNullException(nameof(arData));
            }
            if (arRoute == null)
            {
                throw new ArgumentNullException(nameof(arRoute));
            }

            SetArRoute(arRoute, RouteVideo.VideoPlayerControl.VideoSyncSource);
            SetArObjects(arData.Objects);
            if (arData.Panoramas != null)
            {
                panoramas.AddRange(arData.Panoramas.OrderBy(x => x.frame));
            }
            if (arData.Panoramas20 != null)
            {
                autoPanoramas.AddRange(arData.Panoramas20.OrderBy(x => x.frame));
            }
        }

        /// <summary>
        /// Objects whose distance lies outside 0 to the distance of the last video frame are logged
        /// and skipped. For example, with a last-frame distance of 5000, an object at 5200 or -3 is
        /// dropped. Each kept object stores its custom model path and the video frame at its
        /// distance. The list is then sorted by frame.
        /// </summary>
        private void SetArObjects(ARObjectData[] objects)
        {
            if (objects == null)
            {
                return;
            }

            float videoDuration = videoSync.GetDistanceForVideoFrame(videoSync.LastVideoFrame);

            foreach (var objectData in objects)
            {
                if (objectData.Distance < 0 || objectData.Distance > videoDuration)
                {
                    log.Warn($"AR object {objectData.ArName} has incorrectly defined distance {objectData.Distance}. Distance should be in range {0} - {videoDuration}");
                    continue;
                }

                var customModelFilePath = arManager.GetCustomModelFilePath(objectData.CustomUrl);
                var frame = RouteVideo.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance(objectData.Distance);

                staticObjects.Add(new StaticObject(objectData, customModelFilePath, frame));
            }

            staticObjects.Sort((x, y) =>
            {
                return x.Frame.CompareTo(y.Frame);
            });
        }

        /// <summary>
        /// Left empty so the base class does not set up a camera; Initialize assigns UnityCamera
        /// from the route video.
        /// </summary>
        protected override void SetupCamera()
        {
        }

        /// <summary>
        /// Destroys every AR object's GameObject, then removes every rider's lane object and
        /// labels, and empties all collections, including riders. Riders only come back through the
        /// update resolver's add events.
        /// </summary>
        public void ClearARContent()
        {
            log.Info("Clear AR content");
            foreach (var arObject in arObjects)
            {
                Destroy(arObject.gameObject);
            }
            arObjects.Clear();
            foreach (var riderId in riders.Keys)
            {
                DestroyRider(riderId);
                DestroyRiderTitle(riderId);
            }
            riders.Clear();
            riderObjects.Clear();
            riderNameViews.Clear();
            riderValueViews.Clear();
            liveSegmentsArObjects.Clear();
        }

        /// <summary>
        /// Only riders that are not NetRider follow this flag; NetRider pause state comes from the
        /// network status in Update.
        /// </summary>
        public void Pause()
        {
            paused = true;
        }

        public void Resume()
        {
            paused = false;
        }

        /// <summary>
        /// Resets collision state and zeroes speed on every lane object, so lane logic starts fresh
        /// for another ride.
        /// </summary>
        public void RideAgain()
        {
            foreach (var arObject in arObjects)
            {
                if (arObject is ARLaneObject laneObject)
                {
                    laneObject.ResetCollisionDetectionParameters();
                    laneObject.Speed = 0f;
                }
            }
        }

        /// <summary>
        /// Works only when the followed rider is currently drawn as a full model; a placeholder or
        /// missing object leaves it a no-op.
        /// </summary>
        public void TriggerLiveSegmentCelebration(bool competitorBeaten)
        {
            var riderRenderer = mainRiderObject as RiderRenderer;

            if (riderRenderer == null)
            {
                return;
            }

            riderRenderer.TriggerLiveSegmentFinishAnimation(competitorBeaten);
        }

        /// <summary>
        /// Each rider's values are copied onto its lane object before base.Update runs, so the base
        /// class works with this frame's data. After base.Update, the visible set, lean, back light
        /// and panorama are rebuilt. Riders without a lane object are skipped here and handled by
        /// UpdateRidersVisibility.
        /// </summary>
        protected override void Update()
        {
            if (mainRiderObject)
            {
                var riderRenderer = mainRiderObject as RiderRenderer;
                if (riderRenderer != null)
                {
                    riderRenderer.Warmup = InWarmUp;
                }
            }

            foreach (var pair in riders)
            {
                var riderId = pair.Key;
                var rider = pair.Value;

                // Latches the first rider found at the finish; later finishers do not replace it.
                if (rider.IsAtFinish && firstRiderInFinish == null)
                {
                    firstRiderInFinish = rider;
                }

                ARLaneObject arObject;
                if (riderObjects.TryGetValue(riderId, out arObject))
                {
                    var riderRenderer = arObject as RiderRenderer;

                    if (riderRenderer != null)
                    {
                        var netRider = rider as NetRider;

                        if (netRider != null)
                        {
                            riderRenderer.Paused = netRider.Status == RiderStatus.Paused;
                        }
                        else
                        {
                            riderRenderer.Paused = paused;
                        }
                    }

                    arObject.IsAtFinish = rider.IsAtFinish;
                    arObject.Distance = (float)rider.LapDistance;
                    arObject.RouteDistance = (float)rider.RouteDistance;
                    // The rider id is passed as the start position.
                    arObject.StartPosition = riderId;
                    // Missing readings arrive as NaN and are treated as zero, so models do not get
                    // NaN speeds.
                    var speed = rider.GetCurrentValue(SydenorAttribute.Speed);
                    if (double.IsNaN(speed))
                    {
                        speed = 0;
                    }
                    arObject.Speed = (float)speed;

                    if (riderRenderer != null)
                    {
                        var power = rider.GetCurrentValue(SydenorAttribute.Power);
                        if (double.IsNaN(power))
                        {
                            power = 0;
                        }

                        var cadence = rider.GetCurrentValue(SydenorAttribute.Cadence);
                        // Cadence for animation: a missing value becomes 80 when the rider has
                        // power and 0 otherwise. A real value is raised to at least 40 when both
                        // cadence and power are positive, and otherwise becomes 0. Examples:
                        // cadence 25 with 150 power gives 40, and cadence 90 with 0 power gives 0.
                        if (double.IsNaN(cadence))
                        {
                            cadence = power > 0 ? 80 : 0;
                        }
                        else
                        {
                            cadence = cadence > 0 && power > 0
                                ? Math.Max(40, cadence)
                                : 0;
                        }

                        riderRenderer.WinAnimation = rider == firstRiderInFinish && OnlineRaceMode;
                        riderRenderer.Weight = (float)rider.Weight;
                        riderRenderer.Power = (float)power;
                        riderRenderer.Cadence = (float)cadence;
                        riderRenderer.Slope = (float)trajectory.GetSlope(rider.RouteDistance);
                        // Idle animations are locked only for renderers that IsInWarmup does not
                        // treat as warm-up riders.
                        riderRenderer.LockIdleAnimations =
                            LockIdleAnimations && !IsInWarmup(riderRenderer);

                        // When quality settings disable real shadows, each model gets a simple
                        // blob shadow instance. It is destroyed again once shadows are enabled.
                        if (QualitySettings.shadows == ShadowQuality.Disable)
                        {
                            if (riderRenderer.BasicShadowGameObject == null)
                            {
                                riderRenderer.BasicShadowGameObject = Instantiate(BikerBasicShadow, riderRenderer.transform);
                            }
                        }
                        else
                        {
                            if (riderRenderer.BasicShadowGameObject != null)
                            {
                                Destroy(riderRenderer.BasicShadowGameObject);
                                riderRenderer.BasicShadowGameObject = null;
                            }
                        }
                    }
                }
            }

            // -1 when the route video has no followed rider.
            FollowedRiderId = RouteVideo?.Rider?.Id ?? -1;

            UpdateCameraFollowDistance();

            // Hands the current route to the player control before the playback speed is
            // recalculated, then copies back its frame-distance correction for base.Update.
            RouteVideo.VideoPlayerControl.Route = Route;
            RouteVideo.VideoPlayerControl.UpdateVideoPlaybackSpeed();
            FrameIndexDistanceCorrection = RouteVideo.VideoPlayerControl.FrameIndexDistanceCorrection;

            base.Update();

            UpdateRidersVisibility();
            UpdateRidersLean();

            UpdateBackLight();
            UpdatePanorama();

            // Pressing C cycles the video control mode.
            if (Input.GetKeyDown(KeyCode.C))
            {
                ToggleVideoMode();
            }
        }

        /// <summary>
        /// False outside warm-up. The followed rider's renderer counts as warming up, and so do
        /// VirtualRider and GhostRider renderers, found by a reverse lookup of the renderer in
        /// riderObjects. If the renderer is not found, First throws, and any exception gives false.
        /// </summary>
        private bool IsInWarmup(RiderRenderer riderRenderer)
        {
            if (!InWarmUp)
            {
                return false;
            }

            if (mainRiderObject == riderRenderer)
            {
                return true;
            }

            try
            {
                var id = riderObjects.First(x => x.Value == riderRenderer).Key;
                var rider = riders[id];
                if (rider is VirtualRider)
                {
                    return true;
                }
                if (rider is GhostRider)
                {
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Moves to the next VideoControlMode value in declaration order. Past the last value,
        /// FirstOrDefault yields the enum's zero value. SetVideoControlMode may still force Front.
        /// </summary>
        private void ToggleVideoMode()
        {
            SetVideoControlMode(Enum
                .GetValues(typeof(VideoControlMode))
                .Cast<VideoControlMode>()
                .SkipWhile(a => !a.Equals(VideoControlMode)) // first goto current mode
                .Skip(1)  // second go to next
                .FirstOrDefault()); // last go to first or default (actually to front)
        }

        // Resolve @LateUpdate ordering issue by calling rider titles update at end of update cycle (overriding @LateUpdate method from @ARObjectsController class)
        protected void LateUpdate()
        {
            // Runs every frame, while label values and occlusion refresh on the slower
            // InvokeRepeating timers set up in Start.
            UpdateRiderTitles();
        }

        /// <summary>
        /// Chunk segment downloads for AR objects are delegated to the AR manager with the caller's
        /// cancellation token.
        /// </summary>
        protected override async Task<string> GetChunkSegmentFileAsync(string url, CancellationToken ct)
        {
            return await arManager.GetChunkSegmentFileAsync(url, ct);
        }

        /// <summary>
        /// Live-segment labels are inactive while live segments are disabled. Other non-followed
        /// objects use the base rule. The followed rider is forced active while a panorama is
        /// shown. In first-person view (follow distance 0 or less) outside the 360 version, it is
        /// shown only when the base rule allows it and CameraDistanceError exceeds 5.
        /// </summary>
        protected override bool IsArObjectActive(ARObject arObject)
        {
            var baseIsActive = base.IsArObjectActive(arObject);

            if (!LiveSegmentsEnabled && liveSegmentsArObjects.Contains(arObject))
            {
                return false;
            }

            if (arObject != mainRiderObject)
            {
                return baseIsActive;
            }

            if (SelectedPanorama != null)
            {
                return true;
            }

            if (RouteVideo.VideoPlayerControl.CameraFollowDistance <= 0 && !AR360Version)
            {
                return baseIsActive && RouteVideo.VideoPlayerControl.CameraDistanceError > 5;
            }

            return baseIsActive;
        }

        /// <summary>
        /// Also drops the manual panorama's bundle and texture, so the next UpdatePanorama pass
        /// reloads them from the file.
        /// </summary>
        public override void HidePanorama()
        {
            base.HidePanorama();
            if (downloadedPanoramaAsset != null)
            {
                downloadedPanoramaAsset.Unload(true);
                downloadedPanoramaAsset = null;
            }
            seletedPanoramaTexture = null;
        }

        /// <summary>
        /// In AutoPanorama mode a staged loader picks, fetches and shows panoramas near the
        /// followed rider. In any other mode, auto-panorama state is torn down and manual panoramas
        /// are shown inside their visibility windows. In both modes, any shown panorama then has
        /// its camera turned toward the followed rider.
        /// </summary>
        private void UpdatePanorama()
        {
            if (VideoControlMode == VideoControlMode.AutoPanorama)
            {
                if (loadingAutoPanorama == null)
                {
                    // Target frame is the followed rider's position, or the fixed video frame
                    // while time is fixed.
                    var targetFrame = videoSync.GetVideoFrameAtDistance((float)riders[FollowedRiderId].LapDistance);

                    if (RouteVideo.VideoPlayerControl.IsTimeFixed)
                    {
                        targetFrame = RouteVideo.VideoPlayerControl.FixedVideoFrame;
                    }

                    double distance = Route.GetDistanceForFrame(targetFrame);
                    double loadedDistance = loadedAutoPanorama != null ? Route.GetDistanceForFrame(loadedAutoPanorama.Frame) : 0;

                    // Reloads when nothing is loaded, when the loaded panorama lies more than five
                    // seconds of travel behind, or when it lies over 200 ahead. Example with speed
                    // 10 at distance 1000: a panorama at 940 is below 950 and is replaced, one at
                    // 1250 is above 1200 and is replaced, and one at 990 is kept.
                    if (loadedAutoPanorama == null || loadedDistance < distance - RouteVideo.Speed * 5f || loadedDistance > distance + 200)
                    {

                        // If the switch timer has already expired when a new panorama would be
                        // needed, the view returns to Front instead of loading. The cycle counter
                        // advances so the next automatic switch continues the sequence.
                        if (autoCameraSwitchTimeCounter < 0)
                        {
                            autoCameraSwitchModeCounter++;
                            SetVideoControlMode(VideoControlMode.Front);
                            autoCameraSwitchTimeCounter = AutoCameraModeSwitchLongInterval;

                            return;
                        }

                        // Looks for the first panorama beyond the point five seconds ahead; with
                        // fixed time it looks just behind the rider instead (10 back). The
                        // fallbacks are the first panorama after the target frame, then the first
                        // after 50 frames before it.
                        var frmGap = Route.GetFrameAtDistance(distance + RouteVideo.Speed * 5f);

                        if (RouteVideo.VideoPlayerControl.IsTimeFixed)
                        {
                            frmGap = Route.GetFrameAtDistance(distance - 10f);
                        }

                        loadingAutoPanorama = autoPanoramas.FirstOrDefault(x => x.frame > frmGap);

                        if (loadingAutoPanorama == null)
                        {
                            loadingAutoPanorama = autoPanoramas.FirstOrDefault(x => x.frame > targetFrame);
                        }

                        if (loadingAutoPanorama == null)
                        {
                            loadingAutoPanorama = autoPanoramas.FirstOrDefault(x => x.frame > (targetFrame - 50));
                        }

                        // The chosen panorama is already shown, so nothing is loaded.
                        if (loadedAutoPanorama != null && loadingAutoPanorama != null && loadedAutoPanorama.Frame == loadingAutoPanorama.frame)
                        {
                            loadingAutoPanorama = null;
                        }

                        if (loadingAutoPanorama != null)
                        {
                            // Fetches the panorama's local file path without cancellation; an
                            // empty path is treated as a failure in the next stage.
                            loadingAutoPanoramaTask = arManager.GetOmniModePanoramaTextureFileAsync(loadingAutoPanorama, CancellationToken.None);
                        }
                    }
                }
                else
                {
                    if (loadingAutoPanoramaTask != null)
                    {
                        // Stage 1: a faulted download or an empty path abandons this panorama. The
                        // next frame may select one again.
                        if (loadingAutoPanoramaTask.IsFaulted || (loadingAutoPanoramaTask.IsCompleted && string.IsNullOrEmpty(loadingAutoPanoramaTask.Result)))
                        {
                            log.Warn("downloading auto panorama asset bundle has failed url:" + loadingAutoPanorama.url);
                            loadingAutoPanoramaTask = null;
                            loadingAutoPanorama = null;
                        }
                        else if (loadingAutoPanoramaTask.IsCompleted)
                        {
                            try
                            {
                                // Stage 2: opens the bundle asynchronously from the downloaded
                                // file.
                                autoPanoCreateRequest = AssetBundle.LoadFromFileAsync(loadingAutoPanoramaTask.Result);
                                loadingAutoPanoramaTask = null;
                            }
                            catch (Exception e)
                            {
                                log.Error(e, "error creating auto panorama asset bundle loading request");
                                loadingAutoPanoramaTask = null;
                                loadingAutoPanorama = null;
                            }
                        }
                    }
                    else if (autoPanoCreateRequest != null)
                    {
                        // Stage 3: once the bundle is open, reading its assets starts. A failure
                        // here clears every stage field, so the next frame starts over from
                        // selection.
                        if (autoPanoCreateRequest.isDone)
                        {
                            try
                            {
                                loadingAutoPanoAssetBundle = autoPanoCreateRequest.assetBundle;
                                autoPanoCreateRequest = null;
                                autoPanoLoadRequest = loadingAutoPanoAssetBundle.LoadAllAssetsAsync();
                            }
                            catch (Exception e)
                            {
                                log.Error(e, $"error creating auto panorama texture load request from asset budle panoframe{loadingAutoPanorama.frame}");
                                loadingAutoPanoAssetBundle = null;
                                autoPanoCreateRequest = null;
                                loadingAutoPanoramaTask = null;
                                loadingAutoPanorama = null;
                            }
                        }
                    }
                    else if (autoPanoLoadRequest != null)
                    {
                        // Stage 4: the previous auto panorama's bundle is unloaded and hidden
                        // before the new one is wrapped. The request's first asset is cast to a
                        // texture, and a failed cast leaves nothing loaded. Loading state is
                        // cleared in all cases, and a successful result is shown at once.
                        if (autoPanoLoadRequest.isDone)
                        {

                            if (loadedAutoPanorama != null)
                            {
                                try
                                {
                                    loadedAutoPanorama = null;
                                    loadedAutoPanoramaAssetBundle.Unload(true);
                                    loadedAutoPanoramaAssetBundle = null;

                                    HidePanorama();
                                }
                                catch (Exception e)
                                {
                                    log.Error(e, $"error unloading auto current auto panorama");
                                    loadedAutoPanoramaAssetBundle = null;
                                    loadedAutoPanorama = null;
                                }
                            }

                            try
                            {
                                loadedAutoPanorama = new ARPanorama(loadingAutoPanorama, (Texture2D)autoPanoLoadRequest.asset);
                                loadedAutoPanoramaAssetBundle = loadingAutoPanoAssetBundle;
                                log.Info($"Auto panorama successgully loaded frame:{loadedAutoPanorama.Frame}");
                            }
                            catch (Exception e)
                            {
                                log.Error(e, $"error loading auto panorama texture");
                                loadedAutoPanorama = null;
                                loadedAutoPanoramaAssetBundle = null;
                            }

                            autoPanoLoadRequest = null;
                            loadingAutoPanorama = null;
                            loadingAutoPanoAssetBundle = null;

                            if (loadedAutoPanorama != null)
                            {
                                ShowPanorama(loadedAutoPanorama);
                            }
                        }
                    }
                }
            }
            else
            {
                // Waits until the player has actually switched to the intended direction. Until
                // then, auto state is not torn down and no manual panorama is handled.
                if (videoPlayer.IsRear != videoPlayer.IntendedRear)
                {
                    return;
                }

                // Aborts an auto load in progress: partly opened bundles are unloaded and all
                // stage fields are cleared. The download task cannot be cancelled and is simply
                // dropped.
                if (loadingAutoPanorama != null)
                {
                    if (autoPanoCreateRequest != null && autoPanoCreateRequest.assetBundle != null)
                    {
                        autoPanoCreateRequest.assetBundle.Unload(true);
                    }
                    if (loadingAutoPanoAssetBundle != null)
                    {
                        loadingAutoPanoAssetBundle.Unload(true);
                    }
                    loadingAutoPanoramaTask = null;
                    autoPanoCreateRequest = null;
                    autoPanoLoadRequest = null;
                    loadingAutoPanorama = null;
                    loadingAutoPanoAssetBundle = null;
                }

                // Removes a shown auto panorama when leaving AutoPanorama mode.
                if (loadedAutoPanorama != null)
                {
                    loadedAutoPanorama = null;
                    loadedAutoPanoramaAssetBundle.Unload(true);
                    loadedAutoPanoramaAssetBundle = null;
                    HidePanorama();
                }

                if (panoramas.Count <= 0)
                    return;

                if (RouteVideo.Rider == null)
                    return;

                // Don't show panorama if it's disabled in the settings or you are out of the image
                if (!AllowPanorama || !riderObjects.TryGetValue(RouteVideo.Rider.Id, out ARLaneObject mainRiderObject))
                {
                    HidePanorama();
                    return;
                }

                // The out variable above shadows the mainRiderObject field, so the followed
                // rider's lane object comes from that lookup. A panorama is a candidate from frame
                // - visibilityRear - 90 to frame + visibilityFront. Example: frame 1000, rear 30,
                // front 60 gives the range 880 to 1060; loading can start from 881, but the
                // panorama is shown only after frame 970.
                var panorama = panoramas.FirstOrDefault(x => x.frame - x.visibilityRear - PanoramaPreloadTime < mainRiderObject.Frame && x.frame + x.visibilityFront > mainRiderObject.Frame);

                // With no candidate, or a different panorama already shown, the current one is
                // hidden and the method returns. The next pass sees none selected and can take the
                // new candidate.
                if (panorama == null || SelectedPanorama != null && !SelectedPanorama.Frame.Equals(panorama.frame))
                {
                    if (SelectedPanorama != null)
                    {
                        HidePanorama();
                    }
                    return;
                }

                // Loads synchronously. A bundle that fails to open is removed from the list, so it
                // is not retried every frame.
                if (downloadedPanoramaAsset == null)
                {
                    downloadedPanoramaAsset = AssetBundle.LoadFromFile(panorama.url);

                    if (downloadedPanoramaAsset == null)
                    {
                        log.Error("panorama texture asset file load failed");
                        panoramas.Remove(panorama);
                        return;
                    }
                }

                // Takes the bundle's first asset as the texture. An empty bundle is unloaded and
                // its panorama removed from the list.
                if (seletedPanoramaTexture == null)
                {
                    if (downloadedPanoramaAsset.LoadAllAssets().Length > 0)
                    {
                        seletedPanoramaTexture = (Texture2D)downloadedPanoramaAsset.LoadAllAssets()[0];
                    }
                    else
                    {
                        log.Error("Reading texture from loaded asset has failed");
                        downloadedPanoramaAsset.Unload(false);
                        downloadedPanoramaAsset = null;
                        panoramas.Remove(panorama);
                    }
                }

                // Shown only once the rider has passed the start of the rear window, which ends
                // the preload lead time. Camera rotation state is reset so the view snaps to its
                // first target.
                if (seletedPanoramaTexture != null && SelectedPanorama == null && panorama.frame - panorama.visibilityRear < mainRiderObject.Frame)
                {
                    ShowPanorama(new ARPanorama(panorama, seletedPanoramaTexture));

                    panoRatationAnim = null;
                    panoLastTarget = null;
                }
            }

            // Aims the panorama camera 1.85 above the followed rider's model when it is active and
            // placed. At the finish the view zooms in by 20° per second down to 20°; otherwise it
            // widens by 5° per second up to 60°. Example: from 60° at the finish, it reaches 40°
            // after one second and 20° after two. Without a placed model, the camera aims at the
            // route camera position for the rider's frame, with the lower clamp raised to 30°.
            if (SelectedPanorama != null && RouteVideo.Rider != null)
            {
                Vector3 panoCameraVector = Vector3.zero;

                if (riderObjects.ContainsKey(RouteVideo.Rider.Id) && riderObjects[RouteVideo.Rider.Id].isActiveAndEnabled)
                {
                    var riderRenderer = riderObjects[RouteVideo.Rider.Id] as RiderRenderer;
                    if (riderRenderer != null && riderRenderer.transform.position != DefaultObjectPosition)
                    {
                        riderRenderer.UpdateTransform();
                        panoCameraVector = riderRenderer.transform.position + 1.85f * Vector3.up - PanoramaCamera.transform.position;

                        if (riderRenderer.IsAtFinish)
                        {
                            PanoramaCamera.fieldOfView = Mathf.Clamp(PanoramaCamera.fieldOfView - Time.deltaTime * 20, 20, 60);
                        }
                        else
                        {
                            PanoramaCamera.fieldOfView = Mathf.Clamp(PanoramaCamera.fieldOfView + Time.deltaTime * 5, 20, 60);
                        }
                    }
                    else
                    {
                        var targetFrame = videoSync.GetVideoFrameAtDistance((float)RouteVideo.Rider.LapDistance);
                        panoCameraVector = GetCameraPosition(targetFrame) - PanoramaCamera.transform.position;
                        PanoramaCamera.fieldOfView = Mathf.Clamp(PanoramaCamera.fieldOfView + Time.deltaTime * 5, MaxValueViewVisibleDistance, 60);
                    }
                }
                else
                {
                    var targetFrame = videoSync.GetVideoFrameAtDistance((float)RouteVideo.Rider.LapDistance);
                    panoCameraVector = GetCameraPosition(targetFrame) - PanoramaCamera.transform.position;
                    PanoramaCamera.fieldOfView = Mathf.Clamp(PanoramaCamera.fieldOfView + Time.deltaTime * 5, MaxValueViewVisibleDistance, 60);
                }


                // When the followed rider changes, a one-second rotation starts from the current
                // orientation. While more than 0.1 s remains, its target follows the moving rider.
                // Once it finishes, the camera points straight at the target each frame.
                var target = Quaternion.LookRotation(panoCameraVector, Vector3.up);
                if (panoLastTarget != null && RouteVideo.Rider != panoLastTarget)
                {
                    panoRatationAnim = new QuaternionAnimation(
                        PanoramaCamera.transform.rotation,
                        target, 1f);
                }

                if (panoRatationAnim != null && !panoRatationAnim.IsFinished)
                {
                    if (panoRatationAnim.RemainingTime > 0.1f)
                    {
                        panoRatationAnim.UpdateTargetValue(target);
                    }

                    PanoramaCamera.transform.rotation = (Quaternion)panoRatationAnim.GetValue();
                }
                else
                {
                    PanoramaCamera.transform.rotation = target;
                }

                panoLastTarget = RouteVideo.Rider;
            }
        }

        /// <summary>
        /// Near view mode is on only for the Near setting. The follow distance is negated in rear
        /// view; for example, Middle in rear view gives -5.
        /// </summary>
        private void UpdateCameraFollowDistance()
        {
            NearViewMode = RiderCameraDistance == RiderCameraDistance.Near;

            float followDistance = GetCameraFollowDistance(RiderCameraDistance);

            RouteVideo.VideoPlayerControl.CameraFollowDistance = videoPlayer.IsRear ? followDistance * -1 : followDistance;
        }

        /// <summary>
        /// Maps the setting to a follow distance: first person 0, near 1.5, middle 5, far 10. Any
        /// other value throws ArgumentException.
        /// </summary>
        public static float GetCameraFollowDistance(RiderCameraDistance distance)
        {
            switch (distance)
            {
                case RiderCameraDistance.FirstPerson:
                    return 0;
                case RiderCameraDistance.Near:
                    return 1.5f;
                case RiderCameraDistance.Middle:
                    return 5f;
                case RiderCameraDistance.Far:
                    return 10f;
                default:
                    throw new ArgumentException("Unknown rider's camera distance.");
            }
        }

        /// <summary>
        /// Starts unloading all custom AR models without waiting for it to finish.
        /// </summary>
        private void ReleaseCustomModels()
        {
            ARCustomModelLoader.UnloadAllAndClearAsync().AsyncCall();
        }

        /// <summary>
        /// Sets the rider light's direction and shadow strength from the route's values for the
        /// current video frame.
        /// </summary>
        private void UpdateBackLight()
        {
            arLight.transform.rotation = Route.GetLightDirection(videoPlayer.CurrentFrame);
            arLight.shadowStrength = Route.GetShadowIntensity(videoPlayer.CurrentFrame);
        }

        /// <summary>
        /// Places a flat label on the road beside the route at the given distance. The lateral
        /// position is the side offset of the route at that frame minus 0.9 (0.6 × 1.5), mirrored
        /// for left-handed routes. For example, a right-hand side offset of 3 gives x = 2.1, and a
        /// left-handed offset of 3 gives x = -2.1. The label sits 0.02 above ground level (camera
        /// height below the camera), is rotated -90° about X to lie flat, and is scaled to (0.6,
        /// 2.4, 0.6). It returns null when CreateARObject returns null.
        /// </summary>
        private ARObject CreateLiveSegmentGroundLabel(string path, float distance, string name)
        {
            var arObjectOffset = 0.6f;
            var idealDistanceToLeftSide = -1.5f;
            var frame = videoSync.GetVideoFrameAtDistance(distance);

            var sideOffset = Route.LeftHanded
                ? Route.GetLeftSideOffset(frame)
                : Route.GetRightSideOffset(frame);

            var x = (Route.LeftHanded ? -1 : 1) * (arObjectOffset * idealDistanceToLeftSide + sideOffset);
            var verticalOffset = -Route.CameraHeight + 0.02f;
            var position = new Vector3(x, verticalOffset, 0);
            var rotation = new Vector3(-90, 180, 0);
            var scale = new Vector3(1, 4, 1) * arObjectOffset;
            var rotationVariance = 0.0f;
            var liveSegmentLabel = CreateARObject(path, distance, position, rotation, scale, rotationVariance);

            if (liveSegmentLabel == null)
            {
                return null;
            }

            liveSegmentLabel.name = name;
            liveSegmentLabel.VideoPlayer = videoPlayer;

            return liveSegmentLabel;
        }

        /// <summary>
        /// Riders that are not route riders are ignored.
        /// </summary>
        private void UpdateResolver_RiderAdded(IRider rider)
        {
            if (!(rider is IRouteRider routeRider))
            {
                return;
            }

            AddRider(routeRider);
        }

        private void UpdateResolver_RiderRemoved(int riderId)
        {
            RemoveRider(riderId);
        }

        /// <summary>
        /// Adds the rider's data only, ignoring ids already present. Models and labels are created
        /// later by UpdateRidersVisibility when the rider falls inside the visible window.
        /// </summary>
        private void AddRider(IRouteRider rider)
        {
            if (riders.ContainsKey(rider.Id))
            {
                return;
            }

            riders.Add(rider.Id, rider);
        }

        /// <summary>
        /// Unknown ids are ignored; known ones lose their data, lane object and labels.
        /// </summary>
        private void RemoveRider(int riderId)
        {
            if (!riders.ContainsKey(riderId))
            {
                return;
            }

            riders.Remove(riderId);
            DestroyRider(riderId);
            DestroyRiderTitle(riderId);
        }

        /// <summary>
        /// The model's gender comes from the avatar setup when there is one, and falls back to the
        /// rider's gender when that lookup throws ArgumentException. The model is parked at
        /// DefaultObjectPosition on the avatar layer, which the rider light illuminates. Avatar
        /// parts start loading without being awaited, so the renderer is registered at once and the
        /// parts arrive later. A lane of -1 keeps the renderer's own default lane. The renderer
        /// becomes mainRiderObject when the rider is the followed one.
        /// </summary>
        private RiderRenderer CreateRiderModel(IRouteRider rider, float lane)
        {
            var gender = rider.Gender;
            if (rider.AvatarSetup != null)
            {
                // Set initial guess based on Avatar Setup, the above might not
                // match it for users who have been defaulted
                try
                {
                    gender = assetManager.GetSetupGender(rider.AvatarSetup);
                }
                catch (ArgumentException e)
                {
                    log.Warn("Couldn't determine gender based on setup: " + e.Message);
                    // Stick with the default gender, shouldn't happen though
                }
            }

            var isMale = gender == UserGender.Male;
            var prefab = isMale ? BikerMalePrefab : BikerFemalePrefab;
            var riderGO = Instantiate(prefab);
            riderGO.name = GetRiderGOName(rider, gender);

            var riderRenderer = riderGO.AddComponent<RiderRenderer>();
            riderRenderer.Initialize(isMale);
            riderGO.transform.parent = transform;
            riderGO.transform.position = DefaultObjectPosition;
            riderGO.layer = CullingLayers.AvatarRider;

            riderRenderer.Route = Route;
            riderRenderer.VideoSync = videoSync;
            riderRenderer.VideoPlayer = videoPlayer;

            // Load avatar before constructing AR-related class instances and before adding it to the view
            LoadAvatarPartsAsync(riderRenderer.AvatarSetup, rider, gender);

            // Assign values after the above call so that it's safe to call the above while doing initial setup
            if (lane != -1f)
            {
                riderRenderer.Lane = lane;
            }

            riderObjects.Add(rider.Id, riderRenderer);
            arObjects.Add(riderRenderer);

            if (IsMainRider(rider))
            {
                mainRiderObject = riderRenderer;
            }

            return riderRenderer;
        }

        /// <summary>
        /// Produces names such as "NetRider Male 42" from the rider's type name, the model gender
        /// and the id.
        /// </summary>
        private string GetRiderGOName(IRouteRider rider, UserGender avatarGender)
        {
            string genderStr = avatarGender == UserGender.Male ? "Male" : "Female";
            return $"{rider.GetType().Name} {genderStr} {rider.Id}";
        }

        /// <summary>
        /// Loads the parts one category at a time, each awaited before the next. All of them use
        /// the rider's loading-stopper token so they can be cancelled together.
        /// </summary>
        private async void LoadAvatarPartsAsync(ARAvatarSetup setup, IRouteRider rider, UserGender avatarGender)
        {
            var parts = CheckParts(rider);

            foreach (var pair in parts)
            {
                await LoadAvatarPartAsync(avatarGender, pair.Key, pair.Value, setup, rider.LoadingStopper.Token);
            }
        }

        /// <summary>
        /// A part that was not selected gets the category's default part synchronously, or an error
        /// is logged if there is none. A cached part is loaded and scheduled onto the setup, and
        /// its result is awaited only to log a failure. Otherwise the default part is applied at
        /// once and the chosen part loads in the background, with the setup scheduled to swap it in
        /// when the load completes. The background wait only logs; it is not awaited.
        /// </summary>
        private async Task LoadAvatarPartAsync(UserGender gender, string category, AvatarPart part, ARAvatarSetup setup, CancellationToken ct)
        {
            var genderStr = gender.ConvertGender();

            // No part has been selected for this slot, use a default one instead
            if (part == null)
            {
                var defaultPart = assetManager.LoadDefaultPart(genderStr, category);
                if (defaultPart.Item1 == null)
                {
                    log.Error($"Couldn't load default part [{genderStr}, {category}]");
                    return;
                }

                setup.SetupDefaultPart(defaultPart.Item1, category, defaultPart.Item2);
                return;
            }

            if (assetManager.IsPrefabLoaded(category, part.Id))
            {
                // Load part from cache
                var partLoadingTask = assetManager.LoadPartAsync(category, part.Id, ct);
                setup.SchedulePartModelSetup(partLoadingTask, category, part.Color.ToUnityColor());

                // Should always give us an already loaded part, but just in case... 
                if (await partLoadingTask == null)
                {
                    log.Error($"Couldn't load supposedly already loaded prefab [{genderStr}, {category}, {part.Id}]");
                }
                return;
            }

            // Otherwise load a default prefab and start loading the specified one

            // Load default part for the given category
            var defaultPartLoadingTask = assetManager.LoadDefaultPart(genderStr, category);
            if (defaultPartLoadingTask.Item1 == null)
            {
                log.Error($"Couldn't load default part [{genderStr}, {category}]");
            }
            else
            {
                setup.SetupDefaultPart(defaultPartLoadingTask.Item1, category, defaultPartLoadingTask.Item2);
            }

            var customPartLoadingTask = assetManager.LoadPartAsync(category, part.Id, ct);

            // Enqueue customing operation to be executed once the part is loaded
            setup.SchedulePartModelSetup(customPartLoadingTask, category, part.Color.ToUnityColor());

            // Wait for part prefab to load in a background
            Task.Run(async () =>
            {
                if (await customPartLoadingTask == null)
                {
                    log.Error($"Couldn't load custom prefab [{genderStr}, {category}, {part.Id}]");
                }
            });
        }

        /// <summary>
        /// checks if avatar has all parts as epxected and return complete avatar parts list
        /// </summary>
        private Dictionary<string, AvatarPart> CheckParts(IRouteRider rider)
        {
            // Builds one entry per known avatar category. A category with no part gets null, which
            // LoadAvatarPartAsync turns into the default part. A category listed more than once
            // keeps its first part and is reported, for example as "2" followed by the category.
            // Missing parts are warned about only when the rider has a setup without a preset.
            Dictionary<string, int> repeatedParts = new Dictionary<string, int>();

            var avatarPreset = rider.AvatarSetup?.PresetId;
            var avatarParts = rider.AvatarSetup?.Parts ?? new List<AvatarPart>();
            var setupParts = new Dictionary<string, AvatarPart>();

            foreach (var item in AvatarConstants.AllCategoriesStrings)
            {
                var categoryParts = avatarParts.Where(x => x.Category == item).ToList();
                if (categoryParts.Count == 1)
                {
                    setupParts[item] = categoryParts.First();
                }
                else if (categoryParts.Count > 1)
                {
                    repeatedParts.Add(item, categoryParts.Count);
                    setupParts[item] = categoryParts.First();
                }
                else
                {
                    setupParts[item] = null;
                }
            }

            if (rider.AvatarSetup != null)
            {
                if (string.IsNullOrEmpty(avatarPreset) && setupParts.Any(x => x.Value == null))
                {
                    log.Warn($"{rider.GetType().Name} {rider.Id} is missing avatar parts: {string.Join(", ", setupParts.Where(x => x.Value == null).Select(x => x.Key))}");
                }

                if (repeatedParts.Count > 0)
                {
                    log.Warn($"{rider.GetType().Name} {rider.Id} has duplicate avatar parts: {string.Join(", ", repeatedParts.Select(x => $"{x.Value} {x.Key}"))}");
                }
            }
            else if (log.IsDebugEnabled)
            {
                log.Debug($"Rider {rider.Id} does not have avatar setup - old client");
            }

            return setupParts;
        }

        /// <summary>
        /// Builds an invisible lane object for a rider that is too far away for a full model. It
        /// keeps the rider's lane and position so that a label can still be placed over it. A lane
        /// of -1 keeps the object's default lane.
        /// </summary>
        private ARLaneObject CreateRiderObject(IRouteRider rider, float lane)
        {
            var riderGO = new GameObject("RiderObject " + rider.Id) { transform = { parent = transform }, layer = CullingLayers.AvatarRider };
            var riderObject = riderGO.AddComponent<ARLaneObject>();

            riderObject.Route = Route;
            riderObject.VideoSync = videoSync;
            riderObject.VideoPlayer = videoPlayer;

            if (lane != -1f)
            {
                riderObject.Lane = lane;
            }

            riderObjects.Add(rider.Id, riderObject);
            arObjects.Add(riderObject);

            if (IsMainRider(rider))
            {
                mainRiderObject = riderObject;
            }

            return riderObject;
        }

        /// <summary>
        /// Removes the rider's lane object from both lookups, forgets it as the followed rider's
        /// object, and destroys its GameObject. Labels are left alone and are removed by
        /// DestroyRiderTitle.
        /// </summary>
        private void DestroyRider(int riderId)
        {
            ARLaneObject rider;
            if (riderObjects.TryGetValue(riderId, out rider))
            {
                arObjects.Remove(rider);
                riderObjects.Remove(riderId);
                if (rider == mainRiderObject)
                {
                    mainRiderObject = null;
                }
                Destroy(rider.gameObject);
            }
        }

        /// <summary>
        /// Builds the full label for a rider, replacing the placeholder made by
        /// CreateRiderTitleObject. Ghosts get a ghost icon with a border in the user's colour.
        /// StravaRider entries get an effort icon for Kom, Qom and Pr, with no border. All other
        /// riders show their avatar image with a border in the user's colour. A maximum corner
        /// radius makes a pill shape. Every rider except StravaRider also gets a power value view.
        /// </summary>
        private void CreateRiderTitle(IRouteRider rider)
        {
            var riderNameView = UIRect.Create<RiderNameView>(base.transform, "Name " + rider.Id);
            riderNameView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            riderNameView.gameObject.layer = CullingLayers.AvatarRider;
            riderNameView.NameLabel.Font = Fonts.WorkSansBlack;
            riderNameView.SetName(rider.NameShort);

            if (rider is GhostRider)
            {
                riderNameView.SetAvatarResourceIcon(AvatarView.IconType.Ghost);
                riderNameView.SetAvatarBorderColor(rider.UserColor);
                riderNameView.SetAvatarBorderWidth(2.0f);
            }
            else if (rider is StravaRider stravaRider)
            {
                switch (stravaRider.EffortType)
                {
                    case EffortType.Kom:
                        riderNameView.SetAvatarResourceIcon(AvatarView.IconType.StravaKom);
                        break;
                    case EffortType.Qom:
                        riderNameView.SetAvatarResourceIcon(AvatarView.IconType.StravaQom);
                        break;
                    case EffortType.Pr:
                        riderNameView.SetAvatarResourceIcon(AvatarView.IconType.StravaPr);
                        break;
                }

                riderNameView.SetAvatarBorderColor(Color.clear);
                riderNameView.SetAvatarBorderWidth(0.0f);
            }
            else
            {
                riderNameView.SetAvatarUrl(rider.AvatarUrl);
                riderNameView.SetAvatarBorderColor(rider.UserColor);
                riderNameView.SetAvatarBorderWidth(2.0f);
            }
            
            riderNameView.BackgroundColor = GetRiderTitleBackgroundColor(rider);
            riderNameView.SetCornerRadius(float.MaxValue);
            riderNameView.TrimSize();
            riderNameViews.Add(rider.Id, riderNameView);

            if (!(rider is StravaRider))
            {
                var riderValueView = UIRect.Create<RiderValueView>(base.transform, "Value " + rider.Id);
                riderValueView.RectTransform.pivot = new Vector2(0.5f, 0.5f);
                riderValueView.gameObject.layer = CullingLayers.AvatarRider;
                riderValueViews.Add(rider.Id, riderValueView);
            }
        }

        /// <summary>
        /// Placeholder label: an empty 150×26 world-space canvas with a matching BoxCollider. The
        /// collider lets GetVisibleRiderTitles raycast against it before the full label exists.
        /// </summary>
        private void CreateRiderTitleObject(IRouteRider rider)
        {
            var titleObject = UIRect.Create<UIRect>(base.transform, "TitleObject " + rider.Id);
            titleObject.Size = new Vector2(150, 26);
            titleObject.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            titleObject.gameObject.layer = CullingLayers.AvatarRider;
            titleObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            titleObject.AddComponent<BoxCollider>().size = titleObject.Size;

            riderNameViews.Add(rider.Id, titleObject);
        }

        /// <summary>
        /// Destroys and forgets the rider's name view and value view, whichever exist.
        /// </summary>
        private void DestroyRiderTitle(int riderId)
        {
            UIRect rect;

            if (riderNameViews.TryGetValue(riderId, out rect))
            {
                riderNameViews.Remove(riderId);
                Destroy(rect.gameObject);
            }

            RiderValueView valueView;

            if (riderValueViews.TryGetValue(riderId, out valueView))
            {
                riderValueViews.Remove(riderId);
                Destroy(valueView.gameObject);
            }
        }

        /// <summary>
        /// Roll lean comes from route curvature at the model's frame plus the renderer's own
        /// curvature: atan(speed² × curvature / 9.81), converted to degrees. Beyond 20° it is
        /// compressed as 20 + 10.5 × atan((lean - 20) / 10.5), then clamped to ±35. Its change is
        /// limited to 60° per second. Example: speed 10 and curvature 0.05 give about 27.0°,
        /// compressed to about 26.2°. Lane-change lean is clamped to ±6.
        /// </summary>
        private void UpdateRidersLean()
        {
            foreach (var keyValue in riderObjects)
            {
                var riderRenderer = keyValue.Value as RiderRenderer;

                if (riderRenderer == null)
                {
                    continue;
                }

                var riderDistance = riderRenderer.Frame;

                var curvature = Route.GetTrajectoryCurvature(riderDistance);
                curvature += riderRenderer.Curvature;
                float xLean;
                if (curvature == 0f)
                {
                    xLean = 0f;
                }
                else
                {
                    double speed = riders[keyValue.Key].Speed;
                    xLean = 57.29578f * Mathf.Atan((float)(speed * speed * curvature / 9.81));
                    float leanSign = xLean >= 0f ? 1 : -1;
                    float xLeanAbs = Mathf.Abs(xLean);
                    if (xLeanAbs > 20)
                    {
                        xLeanAbs = Mathf.Atan((xLeanAbs - 20f) / 10.5f) * 10.5f + 20f;
                        xLean = xLeanAbs * leanSign;
                    }

                    xLean = Mathf.Clamp(xLean, -35, 35);
                    var previousXLean = riderRenderer.Lean.z;
                    xLean = Mathf.Clamp(xLean, previousXLean - 60f * Time.deltaTime, previousXLean + 60f * Time.deltaTime);
                }

                var laneLean = riderRenderer.LaneChangingDirection;
                laneLean = Mathf.Clamp(laneLean, -6, 6);
                riderRenderer.Lean = new Vector3(0f, laneLean, xLean);
            }
        }

        /// <summary>
        /// Chooses which riders to show and how, relative to the camera distance. The window
        /// reaches forward to the model distance near a close start or finish, and to the full
        /// visibility distance otherwise. It reaches back 1 in front view and the full distance in
        /// rear view, but never less than the overtaking threshold plus one. For example, a
        /// threshold of 3 gives 4 behind, so with the camera at 1000 riders from 996 onward
        /// qualify. While a panorama is shown, the window centres on the followed rider and up to
        /// half the item limit (15 by default) may come from behind.
        /// </summary>
        private void UpdateVisibleRiders()
        {
            float distantMaxDistance = ARObject.MaxDistanceVisibilityModels;
            float maximumDistance = MaximumVisibilityDistance;

            float cameraDistance = CameraDistance;
            bool isCloseStartFinish = AllowStartOrder && cameraDistance < 200;
            float forwardMaxDistance = isCloseStartFinish ? distantMaxDistance : maximumDistance;
            float behindMinDistance = videoPlayer.IsRear ? maximumDistance : 1f;
            int itemsLimit = VisibleRiderTitlesLimit;
            int modelsLimit = 5;

            if (SelectedPanorama != null && RouteVideo.Rider != null)
            {
                cameraDistance = GetModelRouteDistance(RouteVideo.Rider.Id, (float)RouteVideo.Rider.LapDistance);
                behindMinDistance = isCloseStartFinish ? distantMaxDistance : maximumDistance;
                modelsLimit = itemsLimit / 2;
            }

            behindMinDistance = Mathf.Max(behindMinDistance, GetOvertakingThreshold(cameraDistance) + 1);

            float behindMinModelDistance = cameraDistance - behindMinDistance;
            float forwardMaxModelDistance = cameraDistance + forwardMaxDistance;

            float laneWidth;

            if (isCloseStartFinish)
            {
                laneWidth = StartRegionRouteWidth;
            }
            else
            {
                // Usable road width is the average of the route widths at the back and front ends
                // of the window.
                var currentFrame = videoSync.GetVideoFrameAtDistance(behindMinModelDistance);
                var maxFrame = videoSync.GetVideoFrameAtDistance(forwardMaxModelDistance);
                var background = Route.GetLeftSideOffset(currentFrame) + Route.GetRightSideOffset(currentFrame);
                var foregroundOffset = Route.GetLeftSideOffset(maxFrame) + Route.GetRightSideOffset(maxFrame);
                laneWidth = 0.5f * (background + foregroundOffset);
            }

            // laneMax is how many lanes fit in the road width. Riders between laneMax and maxLane
            // fade out, and existing riders are kept up to maxRiderLane. Example: width 6 with
            // LaneWidth 1.5 gives laneMax 4, maxLane about 5.43 and maxRiderLane about 5.93. A
            // rider on lane 4.7 gets an alpha of about 0.51.
            var laneMax = laneWidth / LaneWidth;
            var maxLane = laneMax + 1.4285715f;
            var maxRiderLane = maxLane + 0.5f;
            var behindRiders = new List<VisibleRiderItem>();
            var forwardRiders = new List<VisibleRiderItem>();

            // invalidate panorama ride if followed rider switched or there no rider
            if (SelectedPanorama == null || RouteVideo.Rider == null || RouteVideo.Rider.Id != panoramaRidersPivotId)
            {
                panoramaRiders = null;
                panoramaRidersPivotId = -1;
            }

            // invalidate panorama ride if followed rider is paused
            if (panoramaRidersPivotId != -1 && riderObjects.ContainsKey(panoramaRidersPivotId))
            {
                var riderRenderer = riderObjects[panoramaRidersPivotId] as RiderRenderer;
                if ((riderRenderer != null && riderRenderer.Paused) || riders[panoramaRidersPivotId].Speed == 0)
                {
                    panoramaRiders = null;
                    panoramaRidersPivotId = -1;
                }
            }

            var allRiders = riders.Values.AsEnumerable();

            // While the snapshot exists, only snapshot riders still present in riders are
            // considered, which keeps the panorama crowd stable.
            if (SelectedPanorama != null && panoramaRiders != null)
            {
                allRiders = panoramaRiders.Where(x => riders.ContainsKey(x.Id));
            }

            foreach (var rider in allRiders)
            {
                if (rider.IsAtFinish)
                    continue;

                if (rider is StravaRider && !LiveSegmentsEnabled)
                    continue;

                var modelDistance = GetModelRouteDistance(rider.Id, (float)rider.LapDistance);
                var deltaDistance = modelDistance - cameraDistance;

                // On multi-lap routes, the position one lap ahead or behind is used when it falls
                // inside the window, so riders near the lap seam can still appear.
                if (IsMultilap)
                {
                    if ((modelDistance + lapLength) >= behindMinModelDistance && (modelDistance + lapLength) <= forwardMaxModelDistance)
                    {
                        deltaDistance = modelDistance + (float)lapLength - cameraDistance;
                    }
                    else if ((modelDistance - lapLength) >= behindMinModelDistance && (modelDistance - lapLength) <= forwardMaxModelDistance)
                    {
                        deltaDistance = modelDistance - (float)lapLength - cameraDistance;
                    }
                }

                if (deltaDistance <= -behindMinDistance || deltaDistance >= forwardMaxDistance)
                {
                    continue;
                }

                float computedLane = -1f;
                float riderLane = -1f;

                ARLaneObject riderObject;
                if (riderObjects.TryGetValue(rider.Id, out riderObject))
                {
                    // rider lane is greater than maximum, but only the main rider or the group leader is allowed
                    if (riderObject.Lane > laneMax)
                    {
                        if (IsMainRider(rider) || IsGroupLeader(rider))
                        {
                            riderObject.Lane = laneMax;
                            riderObject.DeltaLane = 0;
                            UpdateRiderCurvature(riderObject, 0, Time.deltaTime);
                            UpdateLaneChangingDirection(riderObject, 0, Time.deltaTime);
                        }
                        else if (riderObject.Lane > maxRiderLane)
                        {
                            continue;
                        }
                    }

                    riderLane = riderObject.Lane + riderObject.LaneCamera;
                }
                else
                {
                    // Initial lane must match lane used in logic in @ARLaneObjectsController.SetIndividualRiderCollisionParameters()
                    // to avoid changing of lane for the first frame
                    int startPosition = -1;
                    computedLane = GetLane((float)rider.RouteDistance, modelDistance, startPosition);

                    // rider lane is greater than maximum, but only the main rider or the group leader is allowed
                    if (computedLane > laneMax)
                    {
                        if (IsMainRider(rider) || IsGroupLeader(rider))
                        {
                            computedLane = laneMax;
                        }
                        else if (computedLane > maxLane)
                        {
                            continue;
                        }
                    }

                    riderLane = computedLane;
                }

                // Alpha is 1 up to laneMax and falls to 0 at maxLane, clamped to 0..1.
                var factor = maxLane > laneMax ? VTMath.Clamp01(VTMath.Lerp(laneMax, 1f, maxLane, 0f, riderLane)) : 1f;

                var item = new VisibleRiderItem()
                {
                    Rider = rider,
                    DeltaDistance = deltaDistance,
                    ModelDistance = modelDistance,
                    Lane = computedLane,
                    Alpha = factor
                };

                if (deltaDistance < 0)
                {
                    behindRiders.Add(item);
                }
                else
                {
                    forwardRiders.Add(item);
                }
            }

            // Both lists are ordered nearest first. Behind riders have negative deltas, so they
            // are sorted in descending order.
            behindRiders.Sort((p1, p2) => p2.DeltaDistance.CompareTo(p1.DeltaDistance));
            forwardRiders.Sort((p1, p2) => p1.DeltaDistance.CompareTo(p2.DeltaDistance));

            RemoveRidersOutside(behindRiders, maxRiderLane);
            RemoveRidersOutside(forwardRiders, maxRiderLane);

            // prioritize group leader and main rider
            if (GroupLeaderUserId > 0)
            {
                PrioritizeRider(behindRiders, i => IsGroupLeader(i.Rider));
                PrioritizeRider(forwardRiders, i => IsGroupLeader(i.Rider));
            }
            PrioritizeRider(behindRiders, i => IsMainRider(i.Rider));
            PrioritizeRider(forwardRiders, i => IsMainRider(i.Rider));

            var sortedRiders = new List<VisibleRiderItem>();
            // In front view, up to modelsLimit riders come from behind and the rest of the item
            // limit is filled from ahead; rear view swaps the two. Example: front view with limits
            // 5 and 30, 8 behind and 40 ahead gives 5 behind and 25 ahead.
            if (!videoPlayer.IsRear)
            {
                int behindMaxModels = Mathf.Min(modelsLimit, behindRiders.Count);

                for (int i = 0; i < behindMaxModels; i++)
                {
                    sortedRiders.Add(behindRiders[i]);
                }

                int forwardMaxModels = Mathf.Min(itemsLimit - behindMaxModels, forwardRiders.Count);

                for (int i = 0; i < forwardMaxModels; i++)
                {
                    sortedRiders.Add(forwardRiders[i]);
                }
            }
            else
            {
                int forwardMaxModels = Mathf.Min(modelsLimit, forwardRiders.Count);

                for (int i = 0; i < forwardMaxModels; i++)
                {
                    sortedRiders.Add(forwardRiders[i]);
                }

                int behindMaxModels = Mathf.Min(itemsLimit - forwardMaxModels, behindRiders.Count);

                for (int i = 0; i < behindMaxModels; i++)
                {
                    sortedRiders.Add(behindRiders[i]);
                }
            }

            int displayCount = 0;
            visibleRiders.Clear();
            foreach (var item in sortedRiders)
            {
                var rider = item.Rider;
                var deltaDistance = Mathf.Abs(item.DeltaDistance);

                // Riders within five of the model distance are shown as models until
                // VisibleModelsLimit is reached. Riders that close beyond the limit are left out
                // entirely, not shown as labels. Farther riders, up to five short of the maximum
                // distance, are shown as label-only entries while the total stays under
                // VisibleRiderTitlesLimit.
                if (deltaDistance < (distantMaxDistance - 5))
                {
                    if (displayCount < VisibleModelsLimit)
                    {
                        item.ShowModel = true;
                        visibleRiders.Add(rider.Id, item);
                        displayCount++;
                    }
                }
                else
                {
                    if (deltaDistance < (maximumDistance - 5) && visibleRiders.Count < VisibleRiderTitlesLimit)
                    {
                        item.ShowModel = false;
                        visibleRiders.Add(rider.Id, item);
                    }
                }
            }

            VisibleModels = displayCount;

            // update panorama riders list 
            if (SelectedPanorama != null && RouteVideo.Rider != null && panoramaRiders == null)
            {
                panoramaRiders = new List<IRouteRider>();
                foreach (var item in visibleRiders.Values)
                {
                    panoramaRiders.Add(item.Rider);
                }
                panoramaRidersPivotId = RouteVideo.Rider.Id;
            }

        }

        /// <summary>
        /// Walks a nearest-first list and pushes each newly placed rider's lane outward by a
        /// collision step relative to the previous kept newly placed rider. A rider pushed past
        /// maxLane is marked with float.MaxValue and then removed. Riders that already have objects
        /// (lane -1), the followed rider and the group leader are skipped and never serve as the
        /// previous rider. The item lanes changed here become the lanes new objects are created
        /// with.
        /// </summary>
        private void RemoveRidersOutside(List<VisibleRiderItem> sortedList, float maxLane)
        {
            VisibleRiderItem previousVisibleRider = null;

            foreach (var visibleRider in sortedList)
            {
                if (visibleRider.Lane == -1)
                {
                    continue;
                }

                // The main rider and the group leader rider are big priority
                if (IsMainRider(visibleRider.Rider) || IsGroupLeader(visibleRider.Rider))
                {
                    continue;
                }

                if (previousVisibleRider == null)
                {
                    previousVisibleRider = visibleRider;
                    continue;
                }

                float previousDistance = (float)previousVisibleRider.Rider.RouteDistance;
                float currentDistance = (float)visibleRider.Rider.RouteDistance;
                float deltaLane = GetCollisionParameter(previousDistance, currentDistance, GetOvertakingThreshold(previousDistance));
                visibleRider.Lane += deltaLane;

                if (visibleRider.Lane > maxLane)
                {
                    visibleRider.Lane = float.MaxValue;
                }
                else
                {
                    previousVisibleRider = visibleRider;
                }
            }

            sortedList.RemoveAll(i => i.Lane == float.MaxValue);
        }

        /// <summary>
        /// Moves the first matching item to the front of the list; when nothing matches, the list
        /// is unchanged.
        /// </summary>
        private void PrioritizeRider(List<VisibleRiderItem> list, Predicate<VisibleRiderItem> predicate)
        {
            int index = list.FindIndex(predicate);
            if (index != -1)
            {
                var item = list[index];
                list.RemoveAt(index);
                list.Insert(0, item);
            }
        }

        /// <summary>
        /// Does nothing until the video player is initialized. Objects no longer selected are
        /// destroyed with their labels, except riders at the finish, which stay while their
        /// VisibilityLevel is above zero. Selected riders switch between model and placeholder and
        /// keep their current lane. New riders get an object at the item's lane and a placeholder
        /// label. Each object's LaneVisibility then takes the item's alpha.
        /// </summary>
        private void UpdateRidersVisibility()
        {
            if (!videoPlayer.Initialized)
            {
                return;
            }

            UpdateVisibleRiders();

            foreach (var riderId in riderObjects.Keys.ToArray())
            {
                if (!visibleRiders.ContainsKey(riderId))
                {
                    var riderObject = riderObjects[riderId];
                    if (!riderObject.IsAtFinish || riderObject.VisibilityLevel <= 0)
                    {
                        DestroyRider(riderId);
                        DestroyRiderTitle(riderId);
                    }
                }
            }

            foreach (var item in visibleRiders.Values)
            {
                var rider = item.Rider;
                var showModel = item.ShowModel;

                ARLaneObject riderObject;
                if (riderObjects.TryGetValue(rider.Id, out riderObject))
                {
                    if (riderObject is RiderRenderer)
                    {
                        if (!showModel)
                        {
                            DestroyRider(rider.Id);
                            CreateRiderObject(rider, riderObject.Lane);
                        }
                    }
                    else
                    {
                        if (showModel)
                        {
                            DestroyRider(rider.Id);
                            CreateRiderModel(rider, riderObject.Lane);
                        }
                    }
                }
                else
                {
                    if (showModel)
                    {
                        CreateRiderModel(rider, item.Lane);
                    }
                    else
                    {
                        CreateRiderObject(rider, item.Lane);
                    }

                    CreateRiderTitleObject(rider);
                }

                if (riderObjects.TryGetValue(rider.Id, out riderObject))
                {
                    riderObject.LaneVisibility = item.Alpha;
                }
            }
        }

        /// <summary>
        /// Runs every second. Only active labels are returned by GetVisibleRiderTitles, so inactive
        /// ones are not touched here. A visible rider that still has a placeholder gets a full
        /// label. Labels turning visible are enabled and faded in over 0.3 s, and hidden ones fade
        /// out and are then disabled.
        /// </summary>
        private void UpdateRiderTitlesVisibility()
        {
            var visibleRiderTitles = GetVisibleRiderTitles();
            foreach (var riderId in visibleRiderTitles.Keys)
            {
                bool riderTitleIsVisible = visibleRiderTitles[riderId];
                var nameView = riderNameViews[riderId];
                if (riderTitleIsVisible && (nameView as RiderNameView) == null)
                {
                    DestroyRiderTitle(riderId);
                    CreateRiderTitle(riders[riderId]);
                }

                var nameCanvas = nameView.GetComponent<Canvas>();

                if (riderTitleIsVisible)
                {
                    if (!nameCanvas.enabled)
                    {
                        nameCanvas.enabled = true;
                        nameView.SetAlphaAnimated(1f, 0.3f);
                    }

                    RiderValueView valueView;

                    if (riderValueViews.TryGetValue(riderId, out valueView))
                    {
                        if (!valueView.CanvasComponent.enabled)
                        {
                            valueView.CanvasComponent.enabled = true;
                            valueView.SetAlphaAnimated(1f, 0.3f);
                        }
                    }
                }
                else
                {
                    if (nameCanvas.enabled)
                    {
                        nameView.SetAlphaAnimated(0f, 0.3f, () => { nameCanvas.enabled = false; });
                    }

                    RiderValueView valueView;

                    if (riderValueViews.TryGetValue(riderId, out valueView))
                    {
                        if (valueView.CanvasComponent.enabled)
                        {
                            valueView.SetAlphaAnimated(0f, 0.3f, () => { valueView.CanvasComponent.enabled = false; });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs every frame from LateUpdate. A label is hidden when labels are off, its object is
        /// inactive, it is beyond the maximum visibility distance, or it is closer than 3 outside a
        /// panorama. Value views appear only within 30. Label alpha combines distance fading with
        /// the lane fade. A running fade-in is retargeted instead of overwritten, with a floor of
        /// 0.01 so that it is not mistaken for a fade-out.
        /// </summary>
        private void UpdateRiderTitles()
        {
            foreach (var riderId in riderNameViews.Keys)
            {
                ARLaneObject arObject = riderObjects[riderId];
                UIRect nameView = riderNameViews[riderId];

                RiderValueView valueView;
                riderValueViews.TryGetValue(riderId, out valueView);

                float distance = Vector3.Distance(arObject.transform.position, UnityCamera.transform.position);

                if (false == RiderLabelsEnabled ||
                    false == arObject.gameObject.activeSelf ||
                    distance > MaximumVisibilityDistance ||
                    (SelectedPanorama == null && distance < 3f))
                {
                    nameView.Active = false;

                    if (valueView != null)
                    {
                        valueView.Active = false;
                    }
                    continue;
                }

                nameView.Active = true;

                if (valueView != null)
                {
                    valueView.Active = distance < MaxValueViewVisibleDistance;
                }

                float nameAlpha = GetNameViewAlpha(distance) * arObject.LaneVisibility;
                var alphaAnimation = nameView.GetAlphaAnimation();
                if (alphaAnimation != null)
                {
                    if (alphaAnimation.TargetValue > 0)
                    {
                        alphaAnimation.TargetValue = Mathf.Max(nameAlpha, 0.01f);
                    }
                }
                else
                {
                    nameView.Alpha = nameAlpha;
                }

                float valueViewAlpha = GetValueViewAlpha(distance);

                if (valueView != null)
                {
                    float valueAlpha = valueViewAlpha * arObject.LaneVisibility;
                    alphaAnimation = valueView.GetAlphaAnimation();

                    if (alphaAnimation != null)
                    {
                        if (alphaAnimation.TargetValue > 0)
                        {
                            alphaAnimation.TargetValue = Mathf.Max(valueAlpha, 0.01f);
                        }
                    }
                    else
                    {
                        valueView.Alpha = valueAlpha;
                    }
                }

                // Labels grow with distance to stay readable, with a minimum scale of 0.1;
                // panorama views use a fixed scale of 1.
                float distanceScale = SelectedPanorama != null ? 1f : GetDistanceScale(distance);
                distanceScale = Mathf.Max(0.1f, distanceScale);

                Vector3 nameScale = 5 * uiScale * distanceScale;
                // Labels face the camera. In the video view they are turned 180° when the rider is
                // behind the camera distance, and turned again in rear view.
                var riderRotation = UnityCamera.transform.rotation;
                if (SelectedPanorama != null)
                {
                    riderRotation = PanoramaCamera.transform.rotation;
                }
                else
                {
                    if (arObject.Distance < CameraDistance)
                    {
                        riderRotation *= Quaternion.Euler(0, 180, 0);
                    }

                    if (videoPlayer.IsRear)
                    {
                        riderRotation *= Quaternion.Euler(0, 180, 0);
                    }
                }

                // Label height blends from 0.6 rider scales above the model when it is within five
                // of the model distance, down to -0.5 once it is a label-only rider at the model
                // distance. The name is then lifted above the value view as the value view fades
                // in. The rider's own vertical position offset is subtracted.
                float blendFactor = VTMath.Lerp(ARObject.MaxDistanceVisibilityModels - 5, 1f, ARObject.MaxDistanceVisibilityModels, 0f, distance);
                blendFactor = Mathf.Clamp01(blendFactor);
                float lowHeight = Mathf.Lerp(-0.5f * Route.RiderScale, 0.6f * Route.RiderScale, blendFactor);
                float height = 14;
                float nameBaseHeight = lowHeight + nameScale.y * (0.5f * nameView.Height);
                float valueBaseHeight = lowHeight + nameScale.y * (height + 0.5f * nameView.Height + 5);
                float heightOffset = Mathf.Lerp(nameBaseHeight, valueBaseHeight, valueViewAlpha);
                float hideRidersOffset = -Route.RiderScale * arObject.PositionOffset.y;

                nameView.transform.localScale = nameScale;
                nameView.transform.position = arObject.transform.position + riderRotation * new Vector3(0f, heightOffset + hideRidersOffset, 0f);
                nameView.transform.rotation = riderRotation;

                if (valueView != null)
                {
                    float power = lowHeight + nameScale.y * (0.5f * height);
                    valueView.transform.localScale = nameScale;
                    valueView.transform.position = arObject.transform.position + riderRotation * new Vector3(0f, power + hideRidersOffset, 0f);
                    valueView.transform.rotation = riderRotation;
                }
            }
        }

        /// <summary>
        /// Runs every 0.5 s, and only for value views that are active and enabled. In FTP mode, 250
        /// power against an FTP of 200 shows 125 %FTP, and an FTP of 0 shows 0. In W/kg mode, 250
        /// power at a weight of 75 shows about 3.33. In other power units only the progress bar
        /// changes.
        /// </summary>
        private void UpdateRiderTitlesValues()
        {
            foreach (var riderId in riderNameViews.Keys)
            {
                RiderValueView valueView;
                if (true == riderValueViews.TryGetValue(riderId, out valueView) &&
                    true == valueView.Active &&
                    true == valueView.CanvasComponent.enabled)
                {
                    var rider = riders[riderId];
                    var riderPower = rider.GetCurrentValue(SydenorAttribute.Power);
                    if (double.IsNaN(riderPower))
                    {
                        riderPower = 0;
                    }

                    if (PowerUnit == PowerUnit.Ftp)
                    {
                        valueView.SetUnit("%FTP");
                        double relativePower = 0;
                        if (rider.Ftp > 0)
                        {
                            relativePower = 100 * (riderPower / rider.Ftp);
                        }
                        var formattedPower = PercentFormatter.FormatValue(relativePower);
                        valueView.SetValue(formattedPower);
                    }
                    else if (PowerUnit == PowerUnit.WattPerKg)
                    {
                        double relativePower = 0;
                        if (rider.Weight > 0)
                        {
                            relativePower = riderPower / rider.Weight;
                        }
                        var formattedParts = WattKgFormatter.FormatParts(relativePower);
                        valueView.SetUnit(formattedParts[1]);
                        valueView.SetValue(formattedParts[0]);
                    }

                    // The progress bar is 0 at half of FTP and 1 at 1.5 times FTP. Example: with
                    // FTP 200, 100 gives 0, 250 gives 0.75 and 300 gives 1; when FTP is 0,
                    // InverseLerp gives 0.
                    float progress = Mathf.InverseLerp(0.5f * (float)rider.Ftp, 1.5f * (float)rider.Ftp, (float)riderPower);
                    progress = Mathf.Clamp01(progress);
                    valueView.SetProgress(progress);
                }
            }
        }

        /// <summary>
        /// Checks occlusion with physics raycasts from the camera. The followed rider's and the
        /// group leader's labels are always visible. Any other label is visible only when the ray
        /// toward it hits the label itself first. It is hidden if it is the first thing hit on the
        /// ray toward the followed rider's or the leader's label.
        /// </summary>
        private Dictionary<int, bool> GetVisibleRiderTitles()
        {
            Dictionary<int, bool> visibleRiderTitles = new Dictionary<int, bool>();

            int currentRiderId = RouteVideo.Rider != null ? RouteVideo.Rider.Id : -1;
            riderNameViews.TryGetValue(currentRiderId, out UIRect currentRider);

            int groupLeaderId = GetGroupLeaderId();
            riderNameViews.TryGetValue(groupLeaderId, out UIRect groupLeader);

            Vector3 cameraPosition = UnityCamera.transform.position;
            float raycastDistance = MaximumVisibilityDistance;

            foreach (var riderId in riderNameViews.Keys)
            {
                var nameView = riderNameViews[riderId];

                if (!nameView.Active)
                {
                    continue;
                }

                Vector3 direction = nameView.transform.position - cameraPosition;
                bool titleIsVisible = true;
                bool otherTitleRaycast = false;
                bool otherModelRaycast = false;

                if (riderId != currentRiderId && riderId != groupLeaderId)
                {
                    titleIsVisible = Physics.Raycast(cameraPosition, direction, out RaycastHit nameHit, raycastDistance) && nameHit.transform == nameView.transform;

                    if (titleIsVisible && currentRider != null && currentRider.Active)
                    {
                        direction = currentRider.transform.position - cameraPosition;
                        otherTitleRaycast = Physics.Raycast(cameraPosition, direction, out RaycastHit currentRiderHit, raycastDistance) && currentRiderHit.transform == nameView.transform;
                    }

                    if (titleIsVisible && groupLeader != null && groupLeader.Active)
                    {
                        direction = groupLeader.transform.position - cameraPosition;
                        otherModelRaycast = Physics.Raycast(cameraPosition, direction, out RaycastHit groupLeaderHit, raycastDistance) && groupLeaderHit.transform == nameView.transform;
                    }
                }

                visibleRiderTitles[riderId] = titleIsVisible && !otherTitleRaycast && !otherModelRaycast;
            }

            return visibleRiderTitles;
        }

        /// <summary>
        /// Takes the given value, or else the remote setting (true when unavailable), and
        /// repositions labels at once instead of waiting for LateUpdate.
        /// </summary>
        public void ForceUpdateRiderTitles(bool? forceRiderLabelsEnabledValue = null)
        {
            RiderLabelsEnabled = forceRiderLabelsEnabledValue ?? (userManager?.GetRemoteSettings()?.AreRiderLabelsEnabled() ?? true);

            UpdateRiderTitles();
        }

        /// <summary>
        /// The followed rider is matched by id; when no rider is followed, nothing matches.
        /// </summary>
        private bool IsMainRider(IRouteRider rider)
        {
            return RouteVideo.Rider != null && RouteVideo.Rider.Id == rider.Id;
        }

        /// <summary>
        /// Only NetRider or TestRider entries whose UserId equals a positive GroupLeaderUserId
        /// count as the group leader.
        /// </summary>
        private bool IsGroupLeader(IRouteRider rider)
        {
            return (rider is NetRider || rider is TestRider) && GroupLeaderUserId > 0 && rider.UserId == GroupLeaderUserId;
        }

        /// <summary>
        /// Returns the id of the first rider of any type with the leader's user id, or -1 when no
        /// leader is set or none matches.
        /// </summary>
        private int GetGroupLeaderId()
        {
            if (GroupLeaderUserId > 0)
            {
                foreach (var rider in riders.Values)
                {
                    if (rider.UserId == GroupLeaderUserId)
                    {
                        return rider.Id;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Background colour by role, checked in order: the followed rider first, then the group
        /// leader, then StravaRider, then everyone else.
        /// </summary>
        private Color GetRiderTitleBackgroundColor(IRouteRider rider)
        {
            if (IsMainRider(rider))
            {
                return Colors.Blue50;
            }

            if (IsGroupLeader(rider))
            {
                return Colors.Yellow70;
            }

            if (rider is StravaRider)
            {
                return Colors.Strava;
            }

            return Colors.Black50;
        }

        /// <summary>
        /// Scale grows linearly up to distance 10, so 5 gives 0.5 and 10 gives 1. Beyond that, the
        /// growth is damped by a factor falling to 0.5 at the model distance and to 0.1 at the
        /// maximum distance. Negative distances and distances past the maximum give 0, which the
        /// caller raises to 0.1.
        /// </summary>
        private float GetDistanceScale(float riderDistance)
        {
            if (riderDistance < 0f)
            {
                return 0f;
            }

            if (riderDistance < 10f)
            {
                return 0.1f * riderDistance;
            }

            if (riderDistance < ARObject.MaxDistanceVisibilityModels)
            {
                return 0.1f * riderDistance * VTMath.Lerp(10f, 1f, ARObject.MaxDistanceVisibilityModels, 0.5f, riderDistance);
            }

            if (riderDistance < MaximumVisibilityDistance)
            {
                return 0.1f * riderDistance * VTMath.Lerp(ARObject.MaxDistanceVisibilityModels, 0.5f, MaximumVisibilityDistance, 0.1f, riderDistance);
            }

            return 0f;
        }

        /// <summary>
        /// Full opacity until five short of the maximum visibility distance, then fading to 0 at
        /// the maximum.
        /// </summary>
        private float GetNameViewAlpha(float riderDistance)
        {
            return Mathf.Clamp01(VTMath.Lerp(MaximumVisibilityDistance - 5, 1f, MaximumVisibilityDistance, 0f, riderDistance));
        }

        /// <summary>
        /// Full opacity up to 25, fading to 0 at 30; for example, 27.5 gives 0.5.
        /// </summary>
        private float GetValueViewAlpha(float riderDistance)
        {
            return Mathf.Clamp01(VTMath.Lerp(25, 1f, MaxValueViewVisibleDistance, 0f, riderDistance));
        }

        /// <summary>
        /// Called on the UI thread after a settings change. It reloads overtaking distance,
        /// live-segment and label settings, and hides any panorama once panoramas are turned off.
        /// </summary>
        public void Handle(UserSettingsChangedMessage message)
        {
            var remoteSettings = userManager.GetRemoteSettings();
            OvertakingThreshold = (float)remoteSettings.GetOvertakingDistance();
            LiveSegmentsEnabled = LiveSegmentsController.IsLiveSegmentsEnabled(remoteSettings);
            RiderLabelsEnabled = remoteSettings.AreRiderLabelsEnabled();

            if (AllowPanorama != remoteSettings.AllowPanorama)
            {
                AllowPanorama = remoteSettings.AllowPanorama;
                if (!AllowPanorama)
                {
                    HidePanorama();
                }
            };
        }

        /// <summary>
        /// One entry per selected rider for the current pass. Lane is -1 for riders that already
        /// have an object. Alpha is the lane fade, and ShowModel chooses between a full model and a
        /// placeholder.
        /// </summary>
        private class VisibleRiderItem
        {
            public IRouteRider Rider;
            public float ModelDistance;
            public float DeltaDistance;
            public bool ShowModel;
            public float Lane;
            public float Alpha;
        }

    }
}
