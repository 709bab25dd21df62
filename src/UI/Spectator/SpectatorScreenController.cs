/*
 * Drives a spectator view of a route ride. It receives remote riders from a network controller and
 * keeps them in a dictionary keyed by a locally generated rider id. Each frame it advances those
 * riders, decides which rider to follow, and refreshes the map, video, altitude charts,
 * nearby-riders list and riders list. When event data is present (an online race), it also
 * collects split results from the race-watch controller, stores final-split results per user and
 * ranks riders by finish time and then by route distance; a group ride with a virtual leader
 * setting adds a locally simulated leader rider. Every change of the followed rider goes through
 * FollowRider, whether it comes from hotkeys, chart pins, auto-follow timing, disconnects or the
 * fixed-camera check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.UI.AR;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorScreenController :
        BaseRouteTrainingScreenController,
        IHandle<CompAppActionMessage>,
        IHandle<CompAppConnectionMessage>
    {
        /// <summary>
        /// Seconds that must pass after the followed rider changed before auto-follow-leader
        /// switches to the current leader; checked in CheckFollowLeader.
        /// </summary>
        private const double AutoFollowLeaderInterval = 30.0;           // in seconds
        /// <summary>
        /// Seconds after the followed rider reaches the finish before CheckFollowLeader moves to
        /// the leader. Initialize also uses it as the minimum race time before it requests
        /// last-split results on joining.
        /// </summary>
        private const double FollowFinishedRiderInterval = 10.0;        // in seconds

        /// <summary>
        /// Keyed by the local id from GenerateRiderId, not by user id. Holds both network riders
        /// and the virtual group-ride leader.
        /// </summary>
        private Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>();
        /// <summary>
        /// Final-split results keyed by user id. Filled only from last-split data in
        /// SpectatorScreenController_SplitDataChanged, and the first result stored for a user is
        /// kept.
        /// </summary>
        private Dictionary<int, UserSplitResultData> results = new Dictionary<int, UserSplitResultData>();
        /// <summary>
        /// Built only when event data exists; stays null otherwise, so code that indexes it is
        /// reached only in online-race paths.
        /// </summary>
        private List<RouteDetailSplitData> splits;
        private SplitsChecker splitsChecker;
        /// <summary>
        /// User ids of riders who crossed the finish line but whose final-split result has not
        /// arrived yet. GetRiderRank counts them so they still take places ahead of riders on
        /// track.
        /// </summary>
        private List<int> finishedRidersUserIdsWithPendingResults = new List<int>();

        /// <summary>
        /// -1 means no rider is followed; FollowedRider then yields null.
        /// </summary>
        private int followedRiderId = -1;
        /// <summary>
        /// Clock time of the last change of followed rider. TimeSpan.Zero makes CheckFollowLeader
        /// switch to the leader on its next run.
        /// </summary>
        private TimeSpan followedRiderChangedTimestamp;
        /// <summary>
        /// Clock time the followed rider was first seen at the finish. Zero while it has not
        /// finished, and reset whenever another rider is followed.
        /// </summary>
        private TimeSpan followedRiderFinishedTimestamp;

        /// <summary>
        /// Counts from the previous CheckRidersListDataReload call, compared with the current
        /// counts to detect that the list size changed.
        /// </summary>
        private int ridersListResultsCount;
        private int ridersListDisplayedRidersCount;
        private bool ridersListForceReloadRidersData;
        /// <summary>
        /// Set whenever riders or results change, and consumed by UpdateRidersListIfNeeded. Several
        /// changes within one frame therefore cause a single reload.
        /// </summary>
        private bool needsUpdateRidersList;

        /// <summary>
        /// Local rider id of the virtual group-ride leader, or -1 when there is none.
        /// </summary>
        private int virtualGroupLeaderRiderId = -1;

        private bool showDetailAltitudeChart;

        private IAvatarInfoManager avatarInfoManager;
        private IAssetInstanceManager assetInstanceManager;

        public DetailAltitudeChartController DetailAltitudeChartController { get; set; }
        public CurrentValuesViewController CurrentValuesViewController { get; set; }
        public NearbyRidersController NearbyRidersController { get; set; }
        public TrainingAltitudeChartController AltitudeChartController { get; set; }

        public bool ExternalRace => EventData.IsExternal();

        /// <summary>
        /// Effective only for events that are not group rides, whatever the stored setting. Turning
        /// it on clears the change timestamp, so the next CheckFollowLeader jumps to the leader
        /// immediately. The value is persisted through the user manager.
        /// </summary>
        public bool FollowLeader
        {
            get => EventData != null && GroupRide == null && userSettings.FollowLeader;
            set
            {
                if (userSettings.FollowLeader == value) return;

                if (value)
                {
                    followedRiderChangedTimestamp = TimeSpan.Zero;
                }

                userSettings.FollowLeader = value;
                userManager.Save(s => s.FollowLeader = value);
            }
        }

        /// <summary>
        /// An 'as' cast: if the screen is of another type this yields null, and the many Screen
        /// member accesses would then throw.
        /// </summary>
        private SpectatorScreenBase Screen => screen as SpectatorScreenBase;

        private EventData EventData => settings?.EventData;

        private GroupRideData GroupRide => EventData as GroupRideData;

        public bool IsOnlineRace => EventData != null;

        private IRouteRider FollowedRider => riders.TryGetValue(followedRiderId, out var followedRider) ? followedRider : null;

        /// <summary>
        /// A real change requests a layout pass, so the screen re-lays out only when the detail
        /// chart toggles.
        /// </summary>
        private bool ShowDetailAltitudeChart
        {
            get => showDetailAltitudeChart;

            set
            {
                if (value == showDetailAltitudeChart) return;
                showDetailAltitudeChart = value;
                screen.NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Seconds since the event start on the server clock. It is negative before the start (the
        /// countdown) and NaN without an event; since NaN compares false, tests such as
        /// OnlineRaceTime &gt; x fail when there is no event.
        /// </summary>
        private double OnlineRaceTime =>
             IsOnlineRace ?
                eventManager.GetServerTimeSince(EventData.StartTimeUtc) :
                double.NaN;

        private bool VirtualGroupRideLeaderExists => virtualGroupLeaderRiderId > -1;

        /// <summary>
        /// Call order matters. InitSplits must run before InitNetworkController, because the
        /// race-watch controller is built from the splits array. InitVirtualLeader needs the
        /// managers resolved in Awake.
        /// </summary>
        public override void Initialize(TrainingScreenSettings trainingScreenSettings,
                                        CancellationToken ct,
                                        Action<TrainingPreparedResult> prepareFinished)
        {
            base.Initialize(trainingScreenSettings, ct, prepareFinished);

            if (trainingScreenSettings.Route == null)
                throw new ArgumentNullException(nameof(trainingScreenSettings.Route));

            if (trainingScreenSettings.MultiplayerServerInfo == null)
                throw new ArgumentNullException(nameof(trainingScreenSettings.MultiplayerServerInfo));

            InitSplits();

            InitNetworkController(trainingScreenSettings.MultiplayerServerInfo);
            InitVirtualLeader();

            Screen.TrainingTimeView.Active = EventData != null;
            Screen.RidersView.FollowLeaderSwitchEnabled = (EventData != null && GroupRide == null);
            Screen.RidersView.FollowLeaderSwitch.IsOn = FollowLeader;
            Screen.SetChangeViewModeButtonVisible(RouteData.RouteInfo.HasVideo);

            NearbyRidersController.OnlineRaceMode = EventData != null;
            ((RidersListDataSource)Screen.RidersView.RidersListView.DataSource).OnlineRace = EventData != null;
            // Unity's Invoke calls CheckRidersCount by name after 2 seconds, so the no-rider
            // dialog appears only if still nobody has connected by then.
            Invoke("CheckRidersCount", 2);

            // When joining more than 10 seconds after the start, the final split's results are
            // requested at once so already-finished riders are listed. The race-watch controller
            // exists only with event data, so splits is non-null here; with 5 splits this requests
            // index 4.
            if (networkController is NetworkControllerRaceWatch && OnlineRaceTime > FollowFinishedRiderInterval)
            {
                RequestSplitResults(splits.Count - 1);
            }

            signalRAppStateProvider?.SetTrainingSessionPhase(AppTrainingSessionPhaseType.Active);
        }

        /// <summary>
        /// Base close runs first, then a fire-and-forget panorama analytics event. The handlers are
        /// unhooked and the field nulled, so Update's null-conditional call stops driving the
        /// controller.
        /// </summary>
        public override void Close()
        {
            base.Close();

            if (arController != null && arController.PassedPanorama)
            {
                analyticEventManager
                    .CreatePanoramaUsedEvent(RouteData.Id, userManager.GetRemoteSettings().AllowPanorama, AnalyticPanoramaModeType.Spectator)
                    .SendAsync()
                    .AsyncCall(null, null);
            }

            if (networkController != null)
            {
                networkController.EndClient();
                networkController.RiderConnected -= NetworkController_RiderConnected;
                networkController.RiderDisconnected -= NetworkController_RiderDisconnected;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;
                networkController = null;
            }

            signalRAppStateProvider?.EndTrainingSessionState();

            EndFrameRateMonitoring(Guid.Empty);
        }

        /// <summary>
        /// The splits button exists only for non-group-ride events. Opening the view shows the last
        /// passed split, clamped to 0 when the checker reports a negative index.
        /// </summary>
        public override void ShowMenu()
        {
            var menu = UIRect.Create<SpectatorMenuScreen>();
            menu.RidersButton.IsOn = (Screen.RidersView != null) && Screen.RidersView.Active;
            if ((EventData != null) && (GroupRide == null))
            {
                menu.CreateSplitsButton();
                menu.SplitsButton.IsOn = (Screen.SplitsView != null) && Screen.SplitsView.Active;
                menu.SplitsButtonClicked = () =>
                {
                    menu.Close();
                    Screen.ToggleSplitsView();
                    Screen.SplitsView.SetSplitData(splitsChecker.GetAllSplitsResults(),
                        Math.Max(splitsChecker.GetLastPassedSplitIndex(), 0),
                        riders.Values.ToList(),
                        FollowedRider?.UserId ?? -1);
                };
            }

            // The video and map buttons are both shown only when the route has video.
            menu.VideoButton.Active = RouteData.RouteInfo.HasVideo;
            menu.VideoButtonClicked = () =>
            {
                menu.Close();
                ShowVideo();
            };

            menu.MapButton.Active = RouteData.RouteInfo.HasVideo;
            menu.MapButtonClicked = () =>
            {
                menu.Close();
                ShowMap(true);
            };

            menu.RidersButtonClicked = () =>
            {
                menu.Close();
                Screen.ToggleRidersList();
            };

            menu.EndWatchButtonClicked = Close;

            ScreensController.Push(menu);
        }

        /// <summary>
        /// Resolves the avatar and asset managers that InitVirtualLeader uses to build the virtual
        /// leader's avatar.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("spectator");
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
        }

        /// <summary>
        /// Wires clicks on altitude-chart pins and nearby-rider rows to FollowRider. It follows the
        /// virtual leader only if InitVirtualLeader has already set its id.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            AltitudeChartController.SetData(RouteData, userManager.GetUser().UnitSystem, false, EventData != null);
            AltitudeChartController.RiderPinClickedAction = (riderId) =>
            {
                FollowRider(riderId);
            };
            AltitudeChartController.SetUpdateResolver(updateResolver);
            DetailAltitudeChartController.SetData(RouteData, userManager.GetUser().UnitSystem, arController != null && arController.AR360Version, false);
            DetailAltitudeChartController.RiderPinClickedAction = (riderId) =>
            {
                FollowRider(riderId);
            };
            NearbyRidersController.RiderViewClickedAction = (riderId) => FollowRider(riderId);
            NearbyRidersController.SetUpdateResolver(updateResolver);

            if (VirtualGroupRideLeaderExists)
            {
                FollowVirtualGroupRideLeader();
            }
        }

        /// <summary>
        /// Animate the view-mode change only when the map is tracking a rider.
        /// </summary>
        protected override bool AnimateViewModeChange()
        {
            return map != null && map.FollowedRider != null;
        }

        /// <summary>
        /// Network update runs first so riders connected or disconnected this frame are in the
        /// dictionary before they are advanced. After that come resolver, views, auto-follow,
        /// hotkeys, the fixed-camera check and the riders list, in that order.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            networkController?.Update();

            // AR playback runs only once an online race has started; before the start, or without
            // an event, it stays paused.
            if (arController != null)
            {
                if (IsOnlineRace && OnlineRaceTime > 0)
                {
                    arController.Resume();
                }
                else
                {
                    arController.Pause();
                }
            }

            foreach (var rider in riders.Values)
            {
                // Network riders are advanced with 0, presumably taking positions from the
                // network. Other riders, such as the virtual leader, are advanced to the race
                // time, and only in an online race.
                if (rider is NetRider)
                {
                    rider.Update(0);
                }
                else if (IsOnlineRace)
                {
                    rider.Update(OnlineRaceTime);
                }
            }

            // The group ride stores the leader as a user id. It is mapped to the local rider id
            // before the resolver update; -1 when there is no group ride or the leader is not
            // connected.
            var leaderId = GroupRide?.LeaderId ?? -1;
            var leader = updateResolver.GetRiderWithUserId(leaderId);
            var leaderRiderId = leader?.Id ?? -1;
            updateResolver.Update(followedRiderId, leaderRiderId, false);

            // Once the splits view is closed, time pinned by FixCameraOnSplit is released so the
            // video follows the rider again.
            if (!Screen.SplitsView.Active && video != null && video.VideoPlayerControl.IsTimeFixed)
            {
                video.VideoPlayerControl.UnFixTime();
            }

            UpdateViews();

            CheckFollowLeader();

            // Before anyone finishes, the training time shows race time with double.MinValue as
            // the gap. After the first finish it shows the leader's finish time and the time
            // elapsed since; for example, race time 3700 with leader time 3600 shows 3600 and 100.
            if (IsOnlineRace)
            {
                var leaderFinishTime = GetLeaderFinishTime();
                Screen.SetTrainingTime(
                    double.IsNaN(leaderFinishTime) ? OnlineRaceTime : leaderFinishTime,
                    double.IsNaN(leaderFinishTime) ? double.MinValue : OnlineRaceTime - leaderFinishTime
                    );
                // Negated so the countdown label gets a positive value before the start.
                Screen.UpdateCountdownLabel(-OnlineRaceTime);

                if (map != null)
                {
                    map.ZoomOutMode = OnlineRaceTime < 0;
                }

                // True within the last 45 seconds before the start and at any time after it.
                // Nothing in this controller sets the lock back to false.
                if (arController != null && -OnlineRaceTime < 45)
                {
                    arController.LockIdleAnimations = true;
                }
            }

            UpdateHotkeys();
            CheckFixedCameraFollowRiderChange();

            UpdateRidersListIfNeeded();

            signalRAppStateProvider?.UpdateTrainingRideData(FollowedRider, riders.Values);

            // Video-mode buttons appear only in the AR360 version, with a followed rider and the
            // video view mode active.
            if (FollowedRider != null && arController != null && arController.AR360Version)
            {
                Screen.ShowVideoModeButtons = ViewMode == TrainingViewMode.Video;
            } else
            {
                Screen.ShowVideoModeButtons = false;
            }
        }

        /// <summary>
        /// These empty overrides stop the base class from setting up local training, ghost riders,
        /// test riders, live segments, moving detection or activity creation for a spectator.
        /// </summary>
        protected override void InitTraining()
        {
        }

        protected override void InitGhostRidersController()
        {
        }

        protected override void InitTestRidersController()
        {
        }

        protected override void InitLiveSegmentsController()
        {
        }

        /// <summary>
        /// Video starts paused with its camera disabled; FollowRider resumes playback once a rider
        /// is followed.
        /// </summary>
        protected override void InitVideo()
        {
            base.InitVideo();

            if (video != null)
            {
                video.VideoPlayer.Pause();
                video.UnityCamera.enabled = false;
            }
        }

        /// <summary>
        /// The map starts zoomed out only during an online-race countdown, and follows the current
        /// rider if one is already set.
        /// </summary>
        protected override void InitMap()
        {
            base.InitMap();

            if (IsOnlineRace)
            {
                map.ZoomOutMode = OnlineRaceTime < 0;
            }
            else
            {
                map.ZoomOutMode = false;
            }

            map.FollowedRider = FollowedRider;
        }

        protected override void InitMovingChecker()
        {
        }

        protected override void OnMovingChanged(bool moving)
        {
        }

        protected override void CreateActivityAndShowDetailScreen()
        {
        }

        /// <summary>
        /// Spectating never updates career points.
        /// </summary>
        protected override bool AllowsCareerPointsUpdate => false;

        /// <summary>
        /// Remote actions from the companion app: stop closes the screen, camera modes go to the AR
        /// controller, and any other action is ignored.
        /// </summary>
        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            switch (message.Action)
            {
                case CompAppIncomingActionType.Stop:
                    Close();
                    break;
                case CompAppIncomingActionType.SetCameraModeAutoPanorama:
                    arController?.SetVideoControlMode(VideoControlMode.AutoPanorama);
                    break;
                case CompAppIncomingActionType.SetCameraModeFrontView:
                    arController?.SetVideoControlMode(VideoControlMode.Front);
                    break;
                case CompAppIncomingActionType.SetCameraModeRearView:
                    arController?.SetVideoControlMode(VideoControlMode.Rear);
                    break;
                case CompAppIncomingActionType.ToggleGui:
                    ToggleGui();
                    break;
            }
        }

        void IHandle<CompAppConnectionMessage>.Handle(CompAppConnectionMessage message)
        {
            if (message.Action != CompAppState.Connected)
            {
                // force set visible always when disconnecting  
                ForceSetGuiVisible();
            }
        }

        /// <summary>
        /// The timestamps reset only when the id changes, so following the same rider again keeps
        /// the auto-follow timer running. An id not in the dictionary, such as -1, clears following
        /// across the map, video, detail chart pin and info view.
        /// </summary>
        public void FollowRider(int riderId)
        {
            if (riderId != followedRiderId)
            {
                followedRiderChangedTimestamp = Clock.Now;
                followedRiderFinishedTimestamp = TimeSpan.Zero;
            }

            if (riders.TryGetValue(riderId, out var followedRider))
            {
                followedRiderId = riderId;

                if (map != null)
                {
                    map.FollowedRider = followedRider;
                }

                if (video != null)
                {
                    video.Rider = followedRider;
                    // Unless camera time is pinned, the video jumps to the frame for the new
                    // rider's position before playback resumes.
                    if (!video.VideoPlayerControl.IsTimeFixed)
                    {
                        var frame = GetFrameForSkip(followedRider);
                        video.VideoPlayer.Seek((long)frame, true);
                    }
                    video.VideoPlayer.Resume();
                }

                Screen.ShowFollowedRiderInfoView(followedRider);
            }
            else
            {
                followedRiderId = -1;

                if (map != null)
                {
                    map.FollowedRider = null;
                }

                if (video != null)
                {
                    video.Rider = null;
                    video.VideoPlayer.Pause();
                }

                DetailAltitudeChartController.HideFollowedRiderPin();
                Screen.HideFollowedRiderInfoView();
            }

            // The cast lets a null pass through when no rider is found; any rider stored here is
            // expected to be a SydenorRider.
            CurrentValuesViewController.SydenorRider = (SydenorRider)followedRider;
            // The remaining views are told about the change in both branches, including when
            // following is cleared.
            NearbyRidersController.FollowedRiderChanged();
            Screen.RidersView.RidersListView.FollowedRiderId = followedRiderId;

            // The splits view is refreshed only while visible, to highlight the followed rider's
            // user id.
            if (Screen.SplitsView != null && Screen.SplitsView.Active)
            {
                Screen.SplitsView.FollowedRiderUserId = FollowedRider != null ? FollowedRider.UserId : -1;
                Screen.SplitsView.ResultsListView.ReloadData();
            }
        }

        /// <summary>
        /// Reloads at most once per frame, however many times the flag was set since the last
        /// reload.
        /// </summary>
        public void UpdateRidersListIfNeeded()
        {
            if (needsUpdateRidersList)
            {
                Screen.RidersView.ReloadRidersList(GetRidersList());
                needsUpdateRidersList = false;
            }
        }

        /// <summary>
        /// Finished results come first, ordered by finish time, followed by on-track riders ordered
        /// by distance. The search is a case-insensitive substring match on the long name, and
        /// riders without a name are dropped while a search is active.
        /// </summary>
        public List<RiderWrapper> GetRidersList()
        {
            var allRiders = GetRidersResultsToDisplay();
            allRiders.AddRange(GetRidersToDisplay());
            var searchText = Screen.RidersView.SearchInputField.Text;
            if (!string.IsNullOrEmpty(searchText))
            {
                allRiders = allRiders
                    .Where(r => r.NameLong?.ToLower().Contains(searchText.ToLower()) ?? false)
                    .ToList();
            }

            return allRiders;
        }

        /// <summary>
        /// Both lists are filtered by gender before ranking, so the rank is the position within
        /// that gender; any other filter value ranks everyone.
        /// </summary>
        public int GetRiderRank(int riderId, int userId, GenderFilter genderFilter)
        {
            var allRiderResults = GetRidersResultsToDisplay();
            var allRiders = GetRidersToDisplay();

            switch (genderFilter)
            {
                case GenderFilter.Men:
                    allRiderResults = allRiderResults.Where(r => r.Gender == UserGender.Male).ToList();
                    allRiders = allRiders.Where(r => r.Gender == UserGender.Male).ToList();
                    break;
                case GenderFilter.Women:
                    allRiderResults = allRiderResults.Where(r => r.Gender == UserGender.Female).ToList();
                    allRiders = allRiders.Where(r => r.Gender == UserGender.Female).ToList();
                    break;
                default:
                    break;
            }

            return GetRiderRank(riderId, userId, allRiderResults, allRiders);
        }

        /// <summary>
        /// Reloads when forced or when the result count or on-track rider count differs from the
        /// last call, and stores both counts each time. For example, going from 3 to 4 results
        /// forces a reload and returns true. The locals shadow the riders and results fields.
        /// </summary>
        public bool CheckRidersListDataReload(bool forceReload = false)
        {
            ridersListForceReloadRidersData = forceReload;

            var results = GetRidersResultsToDisplay();
            var riders = GetRidersToDisplay();

            if (ridersListResultsCount != results.Count)
            {
                ridersListForceReloadRidersData = true;
            }

            if (ridersListDisplayedRidersCount != riders.Count)
            {
                ridersListForceReloadRidersData = true;
            }

            ridersListResultsCount = results.Count;
            ridersListDisplayedRidersCount = riders.Count;

            if (ridersListForceReloadRidersData)
            {
                Screen.RidersView.ReloadRidersList(GetRidersList());
                return true;
            }

            return false;
        }

        /// <summary>
        /// The search text is read from the input field inside GetRidersList.
        /// </summary>
        public void SearchRiders(string s)
        {
            Screen.RidersView.ReloadRidersList(GetRidersList());
        }

        /// <summary>
        /// Pins video time 15 route-distance units before the split, clamped at 0. A split at 2000
        /// pins at 1985; one at 10 pins at 0. The index must be valid in splits, which exist only
        /// for events.
        /// </summary>
        public void FixCameraOnSplit(int splitIndex)
        {
            if (video != null)
            {
                video.VideoPlayerControl.FixTimeByDistance(Math.Max(0.0f, (float)splits[splitIndex].Distance - 15));
            }
        }
        /// <summary>
        /// Only the race-watch controller supports split requests; with any other controller this
        /// does nothing.
        /// </summary>
        public void RequestSplitResults(int splitIndex)
        {
            if (networkController is NetworkControllerRaceWatch netControllerRaceWatch)
            {
                netControllerRaceWatch.RequestSplitResults((short)splitIndex);
            }
        }

        /// <summary>
        /// Visibility follows user settings every frame. The remaining work needs a followed rider,
        /// and the finish timestamp is recorded once, the first frame that rider is seen at the
        /// finish.
        /// </summary>
        private void UpdateViews()
        {
            ShowDetailAltitudeChart = userSettings.ShowAltitudeDetail;

            NearbyRidersController.SetVisibility(userSettings.ShowNearbyRiders);
            DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);

            if (FollowedRider == null)
            {
                return;
            }

            if (followedRiderFinishedTimestamp == TimeSpan.Zero && FollowedRider.IsAtFinish)
            {
                log.Info("Followed rider finished");
                followedRiderFinishedTimestamp = Clock.Now;
            }

            var followedRiderId = FollowedRider?.Id ?? -1;
            var leaderId = GroupRide?.LeaderId ?? -1;
            AltitudeChartController.UpdateChart(followedRiderId, leaderId);
            DetailAltitudeChartController.UpdateChart(FollowedRider);
            NearbyRidersController.UpdateList(followedRiderId, leaderId);

            if (FollowedRider != null)
            {
                // The splits checker is fed the followed rider's distance, so the passed splits
                // reflect the rider being watched.
                splitsChecker?.Update(FollowedRider.RouteDistance);
            }
        }

        /// <summary>
        /// All hotkeys are ignored while the riders list is open.
        /// </summary>
        private void UpdateHotkeys()
        {
            if (Screen.RidersView.Active)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.M) && VideoAvailable)
            {
                if (ViewMode == TrainingViewMode.Video)
                {
                    ShowMap(true);
                }
                else if (ViewMode == TrainingViewMode.Map)
                {
                    ShowVideo();
                }
            }

            if (Input.GetKeyDown(KeyCode.H))
            {
                ToggleGui();
            }

            // KeyCode.Alpha1 + i maps i from 0 to 8 onto keys 1 to 9.
            for (int i = 0; i < 9; i++)
            {
                if (Input.GetKeyDown((KeyCode)((int)KeyCode.Alpha1 + i)))
                {
                    // Alt plus a digit follows the n-th on-track rider by distance; Alt+3 picks
                    // the third furthest. With too few riders the method returns, skipping the
                    // remaining hotkeys for that frame.
                    if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                    {
                        var onTrackRiders = riders.Values.Where(x => !x.IsAtFinish).OrderByDescending(x => x.RouteDistance).ToArray();
                        if (onTrackRiders.Length <= i)
                        {
                            return;
                        }

                        FollowRider(onTrackRiders[i].Id);
                    }
                    else
                    {
                        // A plain digit opens the splits view at that split index, when such a
                        // split exists.
                        if (splits != null && i < splits.Count)
                        {
                            if (!Screen.SplitsView.Active)
                            {
                                Screen.ToggleSplitsView();
                            }

                            var splitResults = splitsChecker.GetAllSplitsResults();
                            Screen.SplitsView.SetSplitData(splitResults, i,
                                riders.Values.ToList(),
                                FollowedRider != null ? FollowedRider.UserId : -1);
                        }
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                Screen.ToggleRidersList();
            }

            if (Input.GetKeyDown(KeyCode.PageDown) && Screen.SplitsView.Active)
            {
                Screen.SplitsView.ShowLast();
            }
            if (Input.GetKeyDown(KeyCode.PageUp) && Screen.SplitsView.Active)
            {
                Screen.SplitsView.ShowFirst();
            }

            // L follows the group-ride leader, preferring the virtual leader when one exists.
            // SingleOrDefault throws if two riders share the leader's user id.
            if (GroupRide != null && Input.GetKeyDown(KeyCode.L))
            {
                if (VirtualGroupRideLeaderExists)
                {
                    FollowRider(virtualGroupLeaderRiderId);
                }
                else
                {
                    var leader = riders.Values.SingleOrDefault(r => r.UserId == GroupRide.LeaderId);
                    if (leader == null) return;
                    FollowRider(leader.Id);
                }
            }
        }

        /// <summary>
        /// Flips canvas visibility and reports the new state to the app-state provider.
        /// </summary>
        private void ToggleGui()
        {
            var canvas = Screen.GetComponent<Canvas>();
            bool enabled = canvas.enabled = !canvas.enabled;
            signalRAppStateProvider?.SetGuiState(enabled);
        }

        private void ForceSetGuiVisible()
        {
            var canvas = Screen.GetComponent<Canvas>();
            canvas.enabled = true;
            signalRAppStateProvider?.SetGuiState(true);
        }

        /// <summary>
        /// Applies only while video time is pinned on a selected panorama. If the followed rider
        /// falls outside the panorama's visible frame window, following moves to the on-track rider
        /// whose frame is closest to the window's rear edge.
        /// </summary>
        private void CheckFixedCameraFollowRiderChange()
        {
            if (video == null || !video.Prepared)
                return;

            if (!video.VideoPlayerControl.IsTimeFixed)
                return;

            if (arController == null || arController.SelectedPanorama == null)
                return;

            if (FollowedRider == null)
                return;

            var followedRiderFrame = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float)FollowedRider.LapDistance);
            float multiLoopFrame = followedRiderFrame;
            // On multi-lap routes the frame is also tried shifted by one whole video length, so a
            // rider one loop further at the same spot still counts as inside the window.
            if (IsMultiLap)
            {
                multiLoopFrame = followedRiderFrame + video.VideoPlayerControl.VideoSyncSource.LastVideoFrame;
            }
            // The window is [Frame - VisibilityFramesRear, Frame + VisibilityFramesFront]. With
            // Frame 1000, rear 50 and front 200 it spans 950 to 1200, so a rider at frame 1300
            // triggers the search.
            var cameraFrameBack = arController.SelectedPanorama.Frame + arController.SelectedPanorama.VisibilityFramesFront;
            var cameraFrameFront = arController.SelectedPanorama.Frame - arController.SelectedPanorama.VisibilityFramesRear;

            if (followedRiderFrame > cameraFrameBack || followedRiderFrame < cameraFrameFront)
            {
                if (multiLoopFrame > cameraFrameBack || multiLoopFrame < cameraFrameFront)
                {
                    var minDistance = float.MaxValue;
                    IRouteRider nearestRider = FollowedRider;
                    var currentLookFrame = arController.SelectedPanorama.Frame - arController.SelectedPanorama.VisibilityFramesRear;

                    foreach (var rider in riders.Values)
                    {
                        if (rider.IsAtFinish)
                        {
                            continue;
                        }

                        var frame = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float)rider.LapDistance);
                        // Distance is measured to the rear edge of the window. The lap-shifted
                        // frame is tried only when the unshifted one was not closer.
                        var distance = Math.Abs(currentLookFrame - frame);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            nearestRider = rider;
                        }
                        else if (IsMultiLap)
                        {
                            frame += video.VideoPlayerControl.VideoSyncSource.LastVideoFrame;
                            distance = Math.Abs(currentLookFrame - frame);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                nearestRider = rider;
                            }
                        }
                    }

                    // If every rider has finished, nearestRider stays the followed rider and
                    // nothing changes.
                    if (nearestRider != FollowedRider)
                    {
                        FollowRider(nearestRider.Id);
                    }
                }
            }
        }

        private void FollowVirtualGroupRideLeader()
        {
            FollowRider(virtualGroupLeaderRiderId);
        }

        /// <summary>
        /// Results are converted using the route length and ordered by ascending finish time.
        /// </summary>
        private List<RiderWrapper> GetRidersResultsToDisplay()
        {
            return results
                .Select(x => x.Value.ConvertToWrapperClass(RouteData.RouteInfo.Length))
                .OrderBy(r => r.FinishTime)
                .ToList();
        }

        /// <summary>
        /// Only riders not yet at the finish, ordered by descending route distance.
        /// </summary>
        private List<RiderWrapper> GetRidersToDisplay()
        {
            return riders
                .Select(x => x.Value)
                .Where(r => !r.IsAtFinish)
                .Select(x => x.ConvertToWrapperClass())
                .OrderByDescending(r => r.RouteDistance)
                .ToList();
        }

        /// <summary>
        /// Returns the 1-based position of the user in the list, or 0 when absent.
        /// </summary>
        private int GetResultRank(int userId, List<RiderWrapper> allRiders)
        {
            for (int i = 0; i < allRiders.Count; ++i)
            {
                if (allRiders[i].UserId == userId)
                {
                    return i + 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// The rank is 1 plus the on-track riders strictly further along, plus all stored results,
        /// plus finishers still awaiting results. Two ahead, 5 results and 1 pending gives 9.
        /// Riders at equal distance share a rank, and a rider missing from the list, for example
        /// after gender filtering, gets 0.
        /// </summary>
        private int GetRiderRank(int riderId, List<RiderWrapper> allRiders, int resultsCount)
        {
            var rank = 1;
            var rider = allRiders.SingleOrDefault(r => r.RiderId == riderId);
            if (rider == null) return 0;

            foreach (var r in allRiders)
            {
                if (r.RouteDistance > rider.RouteDistance)
                {
                    rank++;
                }
            }

            return rank + resultsCount + finishedRidersUserIdsWithPendingResults.Count;
        }

        private int GetRiderRank(int riderId, int userId, List<RiderWrapper> allRiderResults, List<RiderWrapper> allRiders)
        {
            if (riderId < 0)
            {
                // No rider exists in rider list, try to find result by userId
                return GetResultRank(userId, allRiderResults);
            }

            return GetRiderRank(riderId, allRiders, allRiderResults.Count);
        }

        /// <summary>
        /// Each connecting rider gets a fresh local id and a finish-line handler. The first rider
        /// is followed automatically, and its change timestamp is zeroed so auto-follow-leader may
        /// switch away at once.
        /// </summary>
        private void NetworkController_RiderConnected(NetRider rider)
        {
            rider.FinishLineCrossed += Rider_FinishLineCrossed;
            rider.Id = GenerateRiderId();

            if (IsMultiLap)
            {
                rider.SetMultiLap(EventData.Laps, RouteData.RouteInfo.LapLength);
            }

            AddRider(rider);

            if (riders.Count == 1)
            {
                FollowRider(rider.Id);
                followedRiderChangedTimestamp = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Deduplicated, so a rider crossing the line again is counted once.
        /// </summary>
        private void Rider_FinishLineCrossed(IRouteRider rider)
        {
            if (!finishedRidersUserIdsWithPendingResults.Contains(rider.UserId))
            {
                finishedRidersUserIdsWithPendingResults.Add(rider.UserId);
            }
        }

        /// <summary>
        /// If the followed rider leaves, following moves to the nearest on-track rider ahead,
        /// otherwise behind, otherwise it clears with -1.
        /// </summary>
        private void NetworkController_RiderDisconnected(NetRider rider)
        {
            rider.FinishLineCrossed -= Rider_FinishLineCrossed;
            riders.Remove(rider.Id);
            updateResolver.RemoveRider(rider.Id);

            if (followedRiderId == rider.Id)
            {
                var nearestRider = GetNearestRiderAhead(rider.RouteDistance) ?? GetNearestRiderBehind(rider.RouteDistance);
                FollowRider(nearestRider?.Id ?? -1);
            }

            CheckRidersCount();
            needsUpdateRidersList = true;
        }

        /// <summary>
        /// Split data updates the checker and the visible splits view. Results for the last split
        /// also move users from pending to final results, and a result already stored for a user is
        /// not replaced.
        /// </summary>
        private void SpectatorScreenController_SplitDataChanged(int splitIndex, List<UserSplitResultData> splitResults)
        {
            if (splitsChecker != null)
            {
                splitsChecker.SetSplitResults(splitIndex, splitResults);

                if (Screen.SplitsView != null && Screen.SplitsView.Active)
                {
                    Screen.SplitsView.UpdateSplitData(splitsChecker.GetSplit(splitIndex), splitResults);
                }
            }

            if (splitIndex == splits.Count - 1)
            {
                foreach (var result in splitResults)
                {
                    if (finishedRidersUserIdsWithPendingResults.Contains(result.UserId))
                    {
                        finishedRidersUserIdsWithPendingResults.Remove(result.UserId);
                    }
                    if (!results.ContainsKey(result.UserId))
                    {
                        results.Add(result.UserId, result);
                    }
                }

                needsUpdateRidersList = true;
            }
        }

        /// <summary>
        /// Runs only in event mode for a group ride with a virtual leader setting. It builds the
        /// leader's trajectory from the route geometry and its avatar from the user's setup when a
        /// uid is given, falling back to a gender preset. A forced preset is applied on top, and
        /// the leader is registered as a rider.
        /// </summary>
        private void InitVirtualLeader()
        {
            if (!EventMode)
            {
                return;
            }

            if (!(EventData is GroupRideData antiLeaderEventData))
            {
                return;
            }

            if (antiLeaderEventData.VirtualLeaderSetting == null)
            {
                return;
            }

            var route = new Trajectory();
            var distances = settings.Route.Geometry.Select(x => x.Distance).ToArray();
            var geoPoints = settings.Route.Geometry.Select(x => new GeoPoint(x.Latitude, x.Longitude, x.Altitude)).ToArray();
            route.Load(geoPoints, distances);

            var leaderSettings = antiLeaderEventData.VirtualLeaderSetting;
            UserAvatarSetup avatarSetup = null;
            if (!string.IsNullOrEmpty(leaderSettings.FirebaseUId))
            {
                avatarSetup = avatarInfoManager.GetAnyUserAvatarSetup(leaderSettings.FirebaseUId);
            }
            if (avatarSetup == null)
            {
                var avatarPreset = assetInstanceManager.GetPresetData(VirtualRider.GetAvatarPreset(leaderSettings.Gender));
                avatarSetup = new UserAvatarSetupBuilder().WithPreset(avatarPreset).Build();
            }

            int? forcedPresetId = null;
            // Any gender other than male takes the female forced preset. Event data is consulted
            // before group-ride settings.
            switch (leaderSettings.Gender)
            {
                case UserGender.Male:
                    forcedPresetId = settings.EventData?.ForcePresetMaleId ?? settings.GroupRide?.ForcePresetMaleId ?? null;
                    break;
                default:
                    forcedPresetId = settings.EventData?.ForcePresetFemaleId ?? settings.GroupRide?.ForcePresetFemaleId ?? null;
                    break;
            }
            
            if (forcedPresetId != null)
            {
                avatarSetup = assetInstanceManager.ApplyForcedPreset(avatarSetup, forcedPresetId.GetValueOrDefault());
            }
            
            leaderSettings.AvatarSetup = avatarSetup;
            leaderSettings.Route = route;

            var leaderRider = new VirtualRider(leaderSettings);
            virtualGroupLeaderRiderId = GenerateRiderId();
            leaderRider.Id = virtualGroupLeaderRiderId;
            AddRider(leaderRider);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id, so ids come from GenerateRiderId, which is
        /// given the current keys. Each addition refreshes the no-rider dialog and marks the list
        /// for reload.
        /// </summary>
        private void AddRider(IRouteRider rider)
        {
            riders.Add(rider.Id, rider);
            updateResolver.AddRider(rider);
            CheckRidersCount();
            needsUpdateRidersList = true;
        }

        #region Initialization

        /// <summary>
        /// With event data the race-watch controller is used and split changes are routed here;
        /// otherwise a plain watch controller is used. Close removes the three rider and connection
        /// handlers added here.
        /// </summary>
        private void InitNetworkController(MultiplayerServerInfo serverInfo)
        {
            if (EventData != null)
            {
                networkController = new NetworkControllerRaceWatch(EventData, splits.ToArray(), GetNetworkControllerSettings(serverInfo), messenger);
                ((NetworkControllerRaceWatch)networkController).SplitDataChanged += SpectatorScreenController_SplitDataChanged;
            }
            else
            {
                networkController = new NetworkControllerWatch(GetNetworkControllerSettings(serverInfo), messenger);
            }
            networkController.RiderConnected += NetworkController_RiderConnected;
            networkController.RiderDisconnected += NetworkController_RiderDisconnected;
            networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;
        }

        /// <summary>
        /// Without event data, splits and the checker stay null.
        /// </summary>
        private void InitSplits()
        {
            if (EventData == null)
            {
                return;
            }
            splits = RouteUtils.InitSplitsFromRoute(RouteData);

            splitsChecker = new SplitsChecker(splits, null, 0);
        }
        #endregion Initialization

        #region Helpers

        /// <summary>
        /// With AR, the frame is taken at the lap distance minus the camera follow distance,
        /// clamped at 0; lap distance 120 with follow distance 8 gives the frame at 112. Without AR
        /// it uses the rider's own lap distance. Callers must ensure video is set.
        /// </summary>
        private float GetFrameForSkip(IRouteRider rider)
        {
            if (arController != null)
            {
                var followDistance = TrainingARController.GetCameraFollowDistance(arController.RiderCameraDistance);
                float fixFrame = (float)rider.LapDistance;
                var frame = Mathf.Max(0.0f, fixFrame - followDistance);
                return video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance(frame);
            } else
            {
                var frame = Mathf.Max(0.0f, (float)rider.LapDistance);
                return video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance(frame);
            }
        }

        private int GenerateRiderId()
        {
            return IdGenerator.GenerateId(riders.Keys, 1);
        }

        /// <summary>
        /// Returns the on-track rider with the greatest route distance; on ties the first one found
        /// wins. Null when the dictionary is empty or everyone has finished.
        /// </summary>
        private IRouteRider GetLeader()
        {
            var leaderId = -1;
            double leaderDistance = double.MinValue;
            foreach (var rider in riders.Values)
            {
                if (!rider.IsAtFinish && rider.RouteDistance > leaderDistance)
                {
                    leaderId = rider.Id;
                    leaderDistance = rider.RouteDistance;
                }
            }

            if (leaderId == -1)
            {
                return null;
            }
            return riders[leaderId];
        }

        /// <summary>
        /// Nearest on-track rider strictly ahead; a rider at exactly the same distance is excluded.
        /// Null if none.
        /// </summary>
        private IRouteRider GetNearestRiderAhead(double distance)
        {
            var nearestRiderId = -1;
            double nearestRiderDistance = double.MaxValue;
            foreach (var rider in riders.Values)
            {
                var riderDistance = rider.RouteDistance - distance;
                if (!rider.IsAtFinish && riderDistance > 0 && riderDistance < nearestRiderDistance)
                {
                    nearestRiderId = rider.Id;
                    nearestRiderDistance = riderDistance;
                }
            }

            if (nearestRiderId == -1)
            {
                return null;
            }
            return riders[nearestRiderId];
        }

        /// <summary>
        /// Mirror of GetNearestRiderAhead, looking strictly behind the given distance.
        /// </summary>
        private IRouteRider GetNearestRiderBehind(double distance)
        {
            var nearestRiderId = -1;
            double nearestRiderDistance = double.MaxValue;
            foreach (var rider in riders.Values)
            {
                var riderDistance = distance - rider.RouteDistance;
                if (!rider.IsAtFinish && riderDistance > 0 && riderDistance < nearestRiderDistance)
                {
                    nearestRiderId = rider.Id;
                    nearestRiderDistance = riderDistance;
                }
            }

            if (nearestRiderId == -1)
            {
                return null;
            }
            return riders[nearestRiderId];
        }

        /// <summary>
        /// Smallest final result time in seconds, or NaN when no results exist yet, which makes
        /// Update fall back to showing race time.
        /// </summary>
        private double GetLeaderFinishTime()
        {
            double minTime = double.MaxValue;
            foreach (var result in results.Values)
            {
                if (result.Time.TotalSeconds < minTime)
                    minTime = result.Time.TotalSeconds;
            }

            if (minTime == double.MaxValue)
                return double.NaN;

            return minTime;
        }

        /// <summary>
        /// Shows the no-rider dialog exactly when the dictionary is empty.
        /// </summary>
        private void CheckRidersCount()
        {
            if (riders.Count == 0)
            {
                Screen.ShowNoRiderDialog();
            }
            else
            {
                Screen.HideNoRiderDialog();
            }
        }

        /// <summary>
        /// The finished-rider rule runs before the FollowLeader check, so it applies even with
        /// auto-follow off. While the finish delay has not passed, it also blocks the 30-second
        /// rule. Otherwise, following moves to the leader when the timestamp is zero or more than
        /// 30 seconds old: a change at 100 s switches at 131 s.
        /// </summary>
        private void CheckFollowLeader()
        {
            var leader = GetLeader();
            if (leader == null)
            {
                return;
            }
            if (followedRiderId == leader.Id)
            {
                return;
            }

            if (followedRiderFinishedTimestamp != TimeSpan.Zero)
            {
                if (Clock.SecondsSince(followedRiderFinishedTimestamp) > FollowFinishedRiderInterval)
                {
                    FollowRider(leader.Id);
                }
                return;
            }

            if (!FollowLeader)
            {
                return;
            }

            if (followedRiderChangedTimestamp == TimeSpan.Zero || Clock.SecondsSince(followedRiderChangedTimestamp) > AutoFollowLeaderInterval)
            {
                FollowRider(leader.Id);
            }
        }

        #endregion Helpers
    }
}
