/*
 * Gathers and checks everything a ride screen needs before it opens, then packs it into a
 * TrainingScreenSettings. The abstract TrainingPrepareController provides the shared steps: a
 * subscription check, a route fetch with a local fallback, AR data loading, avatar asset loading
 * and a progress-label mapper. Each concrete controller runs these steps in a fixed order. The
 * route detail always comes first because the AR and avatar steps read its RouteInfo.IsAr.
 * Failures are raised as EnterTrainingOrWatchException or EnterWorkoutException with a FailReason
 * and a localized message, and cancellation surfaces through the token. The caller passes a
 * mutable TrainingPrepareSettingsData, whose EventData and RouteId some controllers overwrite.
 */
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using PeldaRia.AR;
using PeldaRia.Configurations;
using PeldaRia.UI.FlashMessage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Utils.Training
{
    /// <summary>
    /// Prepares route rides that may be tied to an event, an instant ride, a time trial or a plain
    /// training session. On top of the base controller it adds live segments, virtual partners,
    /// split results and event registration.
    /// </summary>
    public class RouteTrainingPrepareController : BaseRouteTrainingPrepareController
    {
        private readonly ILiveSegmentManager liveSegmentManager;
        private readonly VirtualPartnerManager virtualPartnerManager;
        private readonly IUserManager userManager;
        private readonly InstantRideManager instantRideManager;

        public RouteTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, IUserSubscriptionManager userSubscriptionManager, RouteManager routeManager, EventManager eventManager,
            ILiveSegmentManager liveSegmentManager, ARManager arManager, IAvatarInfoManager avatarInfoManager, IAssetInstanceManager assetInstanceManager)
            : base(buildConfig, userManager, userSubscriptionManager, routeManager, eventManager, arManager, avatarInfoManager, assetInstanceManager)
        {
            this.liveSegmentManager = liveSegmentManager;
            this.userManager = userManager;
            // Resolved from the Caliburn.Micro container when the controller is constructed, so
            // the container must already hold an InstantRideManager at that point.
            instantRideManager = Caliburn.Micro.IoC.Get<InstantRideManager>();
            // Built here from the same userManager rather than injected, so each controller
            // instance owns its own VirtualPartnerManager.
            virtualPartnerManager = new VirtualPartnerManager(userManager);
        }

        public override async Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            // Runs before FetchEvent replaces settings.EventData. The FreeAccess exemption in the
            // override therefore sees whatever EventData the caller placed on settings.
            await CheckSubscriptionWithExit(settings);

            settings.EventData = await FetchEvent(settings, progress, token);

            if (settings.EventData != null)
            {
                // The event's route replaces any RouteId the caller set. The route, server,
                // split-result and partner steps below all read this value.
                settings.RouteId = settings.EventData.RouteId;
            }

            // Load instant ride route
            InstantRideDetail instantRideDetail = null;
            // Fetched before registration and kept only for the CreateInstantGroupRide branch of
            // the final switch.
            if (settings.InstantRideInfo != null)
            {
                instantRideDetail = await instantRideManager.GetInstantRideDetail(settings.InstantRideInfo, token);
            }
            
            // First register user for an event (if there is an event)
            await RegisterToEvent(settings, progress, token);
            
            // Runs after RegisterToEvent, so it sees the event once registration has been
            // attempted.
            CheckEvent(settings);

            // Must run before the AR and avatar steps, which read routeDetail.RouteInfo.IsAr.
            var routeDetail = await CheckRouteWithExit(settings.RouteId, progress, token);
            var arData = await LoadArDataWithExit(routeDetail, progress, token);
            await LoadAvatarDataWithExit(routeDetail.RouteInfo.IsAr, progress, token);
            var serverInfo = await GetTrainingMultiplayerWithExit(settings, progress, token);

            // Both loaders return null whenever an event is present. Split results are also null
            // outside race mode.
            var splitResults = await LoadSplitResults(settings, progress, token);
            var virtualPartners = await LoadVirtualPartnersAndActivities(settings, progress, token);

            // Arms are tested in order, and the first match wins: group ride data first, then any
            // other EventData as a race over a possibly multi-lap route. With no event, an instant
            // ride beats RaceMode. Live segments are awaited only inside the last two arms. For
            // example, no event, no InstantRideInfo and RaceMode true yield a time trial carrying
            // split results, live segments and virtual partners.
            return settings.EventData switch
            {
                GroupRideData groupRide => TrainingScreenSettings.CreateGroupRide(routeDetail, arData, serverInfo, groupRide, settings.SessionId),
                EventData race => TrainingScreenSettings.CreateRace(CheckAndCreateMultiLapRoute(routeDetail, race), arData, serverInfo, race, null, settings.SessionId),
                _ => settings.InstantRideInfo != null
                    ? TrainingScreenSettings.CreateInstantGroupRide(routeDetail, arData, serverInfo, instantRideDetail, settings.SessionId)
                    : settings.RaceMode
                        ? TrainingScreenSettings.CreateTimeTrial(routeDetail, arData, serverInfo, splitResults, await LoadLiveSegments(settings, token), virtualPartners, settings.TrialChallengeTask,
                            settings.SessionId)
                        : TrainingScreenSettings.CreateTraining(routeDetail, arData, serverInfo, await LoadLiveSegments(settings, token), virtualPartners, settings.TrialChallengeTask,
                            settings.SessionId)
            };
        }

        /// <summary>
        /// Free-access events skip the whole base check, including its config switch. A null
        /// EventData or a FreeAccess of false falls through to the base rules.
        /// </summary>
        protected override async Task CheckSubscriptionWithExit(TrainingPrepareSettingsData settings)
        {
            // Event route is allowed even to free users
            if (settings.EventData?.FreeAccess == true)
            {
                return;
            }

            await base.CheckSubscriptionWithExit(settings);
        }

        /// <summary>
        /// Loads split results only for time trials without an event. Any failure is logged and
        /// turned into null, so missing splits never stop the ride.
        /// </summary>
        private async Task<List<RouteSplitResultData>> LoadSplitResults(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            if (!settings.RaceMode || settings.EventData != null)
            {
                return null;
            }

            // Only the start of the phase is reported, with value 0.
            progress?.Invoke(TrainingPrepareProgressState.LoadingSplitResults, 0);

            try
            {
                var result = await routeManager.GetSplitResults(settings.RouteId, token);
                // This cancellation throw sits inside the try, so the catch below turns it into a
                // logged null result rather than letting it propagate.
                token.ThrowIfCancellationRequested();
                return result;
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to load split results: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Returns null for events. Otherwise it merges the route's regular virtual partners with
        /// the user's personal-best rider when the remote setting enables it.
        /// </summary>
        private async Task<Dictionary<VirtualPartnerData, VirtualPartnerActivityData>> LoadVirtualPartnersAndActivities(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress,
            CancellationToken token)
        {
            if (settings.EventData != null)
            {
                return null;
            }

            progress?.Invoke(TrainingPrepareProgressState.LoadingVirtualPartners, 0);

            VirtualPartnerResult virtualPartners = await virtualPartnerManager.LoadVirtualPartnersAndActivities(settings.RouteId, token);

            if (userManager.GetRemoteSettings().PersonalBestVirtualRider)
            {
                var personalBestVirtualRider = await virtualPartnerManager.LoadVirtualPersonalBestPartnerAndActivity(settings.RouteId, token);

                foreach (KeyValuePair<VirtualPartnerData, VirtualPartnerActivityData> record in personalBestVirtualRider.Data)
                {
                    // Dresses the personal-best rider in the current user's jersey before merging
                    // it into the regular partner result.
                    record.Key.JerseyId = CurrentUser.JerseyId;
                    virtualPartners.Add(record.Key, record.Value);
                }
            }

            // An invalid result shows a warning toast, but its Data is still returned and used for
            // the ride.
            if (!virtualPartners.IsValid)
            {
                FlashMessageFactory.CreateWarning(I18n.Dashboard.Get("downloadingVirtualPartnersFailedErrorMessage"), FlashMessageLocation.Bottom).Show();
            }

            return virtualPartners.Data;
        }

        /// <summary>
        /// Events use the base controller's online race server lookup. Otherwise the route's server
        /// info is downloaded and returned as received.
        /// </summary>
        private async Task<MultiplayerServerInfo> GetTrainingMultiplayerWithExit(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            progress?.Invoke(TrainingPrepareProgressState.SettingMultiplayer, 0);

            if (settings.EventData != null)
            {
                return await GetOnlineRaceMultiplayerServerWithExit(settings, token);
            }

            var serverInfo = await MultiplayerServerInfoDownloader.GetRoute(settings.RouteId, token);
            token.ThrowIfCancellationRequested();
            return serverInfo;
        }

        /// <summary>
        /// A trial challenge task carries its own raw segment data, which is converted locally with
        /// no network call. Only those converted segments are marked scalable.
        /// </summary>
        private async Task<RouteLiveSegments> LoadLiveSegments(TrainingPrepareSettingsData settings, CancellationToken token)
        {
            RouteLiveSegments liveSegments;
            if (settings.TrialChallengeTask == null)
            {
                liveSegments = await liveSegmentManager.GetLiveSegmentsAsync(settings.RouteId, token);
                token.ThrowIfCancellationRequested();
            }
            else
            {
                liveSegments = liveSegmentManager.ConvertRouteLiveSegments(settings.TrialChallengeTask.LiveSegmentsRawData, settings.RouteId);
                liveSegments.ScalableSegments = true;
            }

            return liveSegments;
        }

        /// <summary>
        /// Does nothing without an event. An early return for an already registered user happens
        /// inside the try and raises nothing. Every exception in the try, including the two thrown
        /// here and any cancellation, is replaced by an EnterTrainingOrWatchException with
        /// FailReason.RegistrationFailed.
        /// </summary>
        private async Task RegisterToEvent(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            if (settings.EventData == null)
            {
                return;
            }

            try
            {
                progress?.Invoke(TrainingPrepareProgressState.RegisteringToEvent, 0);

                if (settings.EventData.IsUserRegistered(CurrentUser.Id))
                {
                    return;
                }

                // An event needing a password fails before any server call when none was given.
                // That exception's message lacks the prefix checked below, so it gets the generic
                // registration message.
                if (settings.EventData.PasswordRequired && string.IsNullOrEmpty(settings.Password))
                {
                    throw new Exception("Password required");
                }

                if (!settings.EventData.IsInAppRegistrationPossible())
                {
                    throw new Exception("External registration");
                }
                
                await eventManager.Register(settings.EventData, settings.Password, token);
                token.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                // Only error messages starting with this prefix get the wrong-password text. Every
                // other error gets the generic registration-failed text.
                if (e.Message.StartsWith("4090"))
                {
                    throw new EnterTrainingOrWatchException(FailReason.RegistrationFailed,
                        $"User [{CurrentUser.Id}] failed to register to race {settings.EventData.Id}",
                        I18n.Dashboard.Get("onlineRaceRegistrationWrongPassword"));
                }

                throw new EnterTrainingOrWatchException(FailReason.RegistrationFailed, $"User [{CurrentUser.Id}] failed to register to race {settings.EventData.Id}",
                    I18n.Dashboard.Get("onlineRaceUserNotRegistrationFailed"));
            }
        }
    }

    /// <summary>
    /// Thrown by CheckSubscriptionWithExit on non-Lorvavo builds when the device limit blocks
    /// access. It shares FailReason.SubscriptionCheckFailed with the expired case and is told apart
    /// only by its type.
    /// </summary>
    public class SubscriptionDeviceNotAllowedException : EnterTrainingOrWatchException
    {
        public SubscriptionDeviceNotAllowedException(string message) : base(FailReason.SubscriptionCheckFailed, message)
        {
        }
    }

    /// <summary>
    /// Thrown by CheckSubscriptionWithExit on non-Lorvavo builds when the subscription or trial has
    /// expired. This check takes precedence over the device check.
    /// </summary>
    public class SubscriptionExpiredException : EnterTrainingOrWatchException
    {
        public SubscriptionExpiredException(string message) : base(FailReason.SubscriptionCheckFailed, message)
        {
        }
    }
    /// <summary>
    /// Base for all prepare controllers. Subclasses implement CheckAndPrepareTrainingSettings by
    /// chaining the protected steps below, each of which either returns data or throws a failure
    /// that ends the preparation.
    /// </summary>
    public abstract class TrainingPrepareController
    {
        /// <summary>
        /// One static logger is shared by every controller instance and subclass.
        /// </summary>
        protected static readonly NLog.ILogger Log = PeldaRia.Logging.SydenorLogger.GetLogger();

        private readonly IBuildConfig buildConfig;
        private readonly ARManager arManager;
        private readonly IAvatarInfoManager avatarInfoManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly IUserManager userManager;
        /// <summary>
        /// Protected so subclasses can make their own route calls, such as the split-result
        /// download.
        /// </summary>
        protected readonly RouteManager routeManager;

        public abstract Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress,
            CancellationToken token);

        protected TrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, IUserSubscriptionManager userSubscriptionManager, RouteManager routeManager,
            ARManager arManager, IAvatarInfoManager avatarInfoManager, IAssetInstanceManager assetInstanceManager)
        {
            this.buildConfig = buildConfig;
            this.routeManager = routeManager;
            this.arManager = arManager;
            this.avatarInfoManager = avatarInfoManager;
            this.assetInstanceManager = assetInstanceManager;

            // Only these four dependencies are null-checked. buildConfig, routeManager and
            // arManager are stored unchecked.
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.userSubscriptionManager = userSubscriptionManager ?? throw new ArgumentNullException(nameof(userSubscriptionManager));
            this.avatarInfoManager = avatarInfoManager ?? throw new ArgumentNullException(nameof(avatarInfoManager));
            this.assetInstanceManager = assetInstanceManager ?? throw new ArgumentNullException(nameof(assetInstanceManager));
        }

        /// <summary>
        /// Asks userManager on every access, so it always reflects the user at the moment of use.
        /// </summary>
        protected UserData CurrentUser => userManager.GetUser();

        /// <summary>
        /// The order is: the config switch off allows everything, then a valid subscription passes.
        /// Non-Lorvavo builds get a specific exception: expired first, then device limit, then
        /// unknown. Lorvavo builds pass only with an active Tg subscription.
        /// </summary>
        protected virtual async Task CheckSubscriptionWithExit(TrainingPrepareSettingsData settings)
        {
            if (!Settings.AppConfig.CheckSubscription)
            {
                return;
            }

            // Fetched anew on each call and not cached by this controller.
            var subscription = await userSubscriptionManager.GetUserSubscriptionAsync();
            if (subscription.IsValid)
            {
                return;
            }

            if (!buildConfig.IsLorvavoApp)
            {
                if (subscription.IsExpired)
                {
                    throw new SubscriptionExpiredException("Expired trial/subscription is not valid for given action.");
                }

                if (!subscription.DeviceAllowed)
                {
                    throw new SubscriptionDeviceNotAllowedException("Device not allowed. Probably hit limit of maximal allowed devices.");
                }

                throw new EnterTrainingOrWatchException(FailReason.SubscriptionCheckFailed, $"Subscription invalid, but reason in unknowns {subscription}");
            }

            // On Lorvavo builds an invalid app subscription still passes when the Tg subscription
            // is active.
            if (TgManager.TgSubscriptionStatus.SubscriptionActive)
            {
                return;
            }

            throw new EnterTrainingOrWatchException(FailReason.SubscriptionCheckFailed, "TG subscription is not valid for given action",
                TgManager.TgSubscriptionStatus.TgLoginStatus.GetLimitedAccessMessage());
        }

        /// <summary>
        /// Prefers freshly downloaded route data and falls back to the locally held route detail
        /// when the fresh data fails its consistency check. For example, a fresh copy that fails
        /// the check alongside a local copy that passes it returns the local copy.
        /// </summary>
        protected async Task<RouteDetailData> CheckRouteWithExit(int routeId, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            progress?.Invoke(TrainingPrepareProgressState.DownloadRouteData, 0);
            var routeDetail = await routeManager.GetFreshRouteDetailAsync(routeId, token);
            token.ThrowIfCancellationRequested();

            if (routeDetail.CheckRouteConsistency())
            {
                return routeDetail;
            }

            routeDetail = routeManager.GetRouteDetail(routeId);
            if (routeDetail.CheckRouteConsistency())
            {
                return routeDetail;
            }

            // Reached only when the local copy also failed. A null result maps to the "not
            // downloaded" message, while any other result maps to the "wrong data" message.
            if (routeDetail == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.RouteCheckFailed, $"Route {routeId} is not downloaded", I18n.Dashboard.Get("routeDownloadFailedError"));
            }

            throw new EnterTrainingOrWatchException(FailReason.RouteCheckFailed, $"Route {routeId} does not pass validity check", I18n.Dashboard.Get("routeWrongDataError"));
        }

        protected async Task<ARData> LoadArDataWithExit(RouteDetailData routeDetail, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            // Non-AR routes get null ARData, which callers pass straight on to the screen
            // factories.
            if (!routeDetail.RouteInfo.IsAr)
            {
                return null;
            }

            // The cache is trimmed before the download so the new AR file has room.
            arManager.ClearCacheByCapacity();

            progress?.Invoke(TrainingPrepareProgressState.DownloadArData, 0);
            var arDataPath = await arManager.GetARFileAsync(routeDetail.RouteInfo, token);
            token.ThrowIfCancellationRequested();

            // An empty or null path is the download-failure signal from GetARFileAsync.
            if (string.IsNullOrEmpty(arDataPath))
            {
                throw new EnterTrainingOrWatchException(FailReason.ArDataDownloadFailed, $"Failed to download ar data for route {routeDetail.Id}", I18n.Dashboard.Get("downloadArDataFailedExceptionMessage"));
            }

            // Forwards the three known AR loading phases as training progress states with their
            // values. Any other phase is not reported.
            var result = await arManager.LoadARData(arDataPath, token, (arProgress, value) =>
            {
                switch (arProgress)
                {
                    case LoadARDataProgress.LoadingARFile:
                        progress?.Invoke(TrainingPrepareProgressState.LoadingARFile, value);
                        break;
                    case LoadARDataProgress.LoadingPanoramas:
                        progress?.Invoke(TrainingPrepareProgressState.LoadingPanoramas, value);
                        break;
                    case LoadARDataProgress.LoadingModels:
                        progress?.Invoke(TrainingPrepareProgressState.LoadingModels, value);
                        break;
                }
            });
            token.ThrowIfCancellationRequested();
            return result;
        }

        /// <summary>
        /// Takes only the AR flag, because avatar assets are needed only for AR routes.
        /// </summary>
        protected async Task LoadAvatarDataWithExit(bool isAR, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            if (!isAR)
            {
                return;
            }

            try
            {
                Log.Info("Loading avatar data");
                progress?.Invoke(TrainingPrepareProgressState.LoadingAvatarData, 0);
                var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync(token);
                token.ThrowIfCancellationRequested();

                if (!await assetInstanceManager.LoadPrefabsAsync(avatarSetup, token))
                {
                    // Cancellation is checked before reporting a load failure, so a cancelled load
                    // surfaces as cancellation rather than as an avatar error.
                    token.ThrowIfCancellationRequested();
                    ThrowLoadException();
                }

                if (!await assetInstanceManager.LoadDefaultPrefabsAsync(token))
                {
                    token.ThrowIfCancellationRequested();
                    ThrowLoadException();
                }
            }
            catch (Exception e)
            {
                if (e is OperationCanceledException)
                {
                    throw;
                }

                ThrowLoadException();
            }

            return;

            // Always throws and never returns normally.
            void ThrowLoadException()
            {
                throw new EnterTrainingOrWatchException(FailReason.AvatarDataDownloadFailed, "Failed to download avatar data", I18n.Dashboard.Get("downloadAvatarDataFailedExceptionMessage"));
            }
        }

        /// <summary>
        /// Maps a progress state to a localized label. States without a label, and any unlisted
        /// state, give null.
        /// </summary>
        public static string TrainingPrepareProgressToLocalizedString(TrainingPrepareProgressState state, float value)
        {
            return state switch
            {
                TrainingPrepareProgressState.SubscriptionCheck => null,
                TrainingPrepareProgressState.DownloadRouteData => I18n.Dashboard.Get("downloadingRouteDataProgressLabel"),
                TrainingPrepareProgressState.DownloadArData => I18n.Dashboard.Get("downloadingArDataProgressLabel"),
                TrainingPrepareProgressState.LoadingARFile => I18n.Dashboard.Get("loadingArDataProgressLabel"),
                TrainingPrepareProgressState.LoadingPanoramas => I18n.Dashboard.Get("downloadingPanoramaProgressLabel"),
                TrainingPrepareProgressState.LoadingModels => I18n.Dashboard.Get("downloadingModelsProgressLabel"),
                TrainingPrepareProgressState.LoadingAvatarData => I18n.Dashboard.Get("downloadingAvatarDataProgressLabel"),
                TrainingPrepareProgressState.SettingMultiplayer => null,
                TrainingPrepareProgressState.LoadingVirtualPartners => I18n.Dashboard.Get("downloadingVirtualPartnersProgressLabel"),
                TrainingPrepareProgressState.LoadingSplitResults => null,
                TrainingPrepareProgressState.LoadingEventData => null,
                TrainingPrepareProgressState.RegisteringToEvent => I18n.Dashboard.Get("onlineRaceRegisteringProgressLabel"),
                _ => null
            };
        }
    }

    /// <summary>
    /// Mutable input shared between the caller and a controller. Route controllers may overwrite
    /// EventData and RouteId during preparation.
    /// </summary>
    public class TrainingPrepareSettingsData
    {
        /// <summary>
        /// Sentinel meaning no target FTP was supplied. The workout controller rejects FTP-test
        /// workouts that still carry it.
        /// </summary>
        public const int InvalidFtp = -1;

        public int WorkoutId { get; set; }

        public int RouteId { get; set; }

        public EventData EventData { get; set; }

        public InstantRideInfoData InstantRideInfo { get; set; }

        public bool RaceMode { get; set; }

        public bool HasResistanceController { get; set; }

        public bool Tutorial { get; set; }

        public bool WatchMode { get; set; }

        public TrialChallengeTaskItem TrialChallengeTask { get; set; }

        public string Password { get; set; }

        public int TargetFtp { get; set; } = InvalidFtp;
        
        /// <summary>
        /// Each new instance gets its own session id unless the caller assigns one.
        /// </summary>
        public Guid SessionId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// A DoWorkout task yields workout settings carrying its WorkoutId. Every other task type
        /// yields route settings, with RaceMode true only for RideTimeTrial. For example, a
        /// RideTimeTrial task for route 5 gives RouteId 5 and RaceMode true.
        /// </summary>
        public static TrainingPrepareSettingsData CreateTrialChallengeTask(TrialChallengeTaskItem task)
        {
            if (task.TaskType == TrialChallengeTaskType.DoWorkout)
            {
                return new TrainingPrepareSettingsData
                {
                    WorkoutId = task.WorkoutId, RouteId = task.RouteId, TrialChallengeTask = task
                };
            }

            return new TrainingPrepareSettingsData
            {
                RouteId = task.RouteId, RaceMode = task.TaskType == TrialChallengeTaskType.RideTimeTrial, TrialChallengeTask = task
            };
        }
    }

    /// <summary>
    /// Prepares the tutorial ride. It checks no subscription and sets up no event or multiplayer,
    /// loading only the route, AR data and avatar assets.
    /// </summary>
    public class TutorialTrainingPrepareController : TrainingPrepareController
    {
        public TutorialTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, IUserSubscriptionManager userSubscriptionManager, RouteManager routeManager,
            ARManager arManager, IAvatarInfoManager avatarInfoManager, IAssetInstanceManager assetInstanceManager) : base(buildConfig, userManager, userSubscriptionManager, routeManager,
            arManager, avatarInfoManager, assetInstanceManager)
        {
        }

        public override async Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress,
            CancellationToken token)
        {
            var routeDetail = await CheckRouteWithExit(settings.RouteId, progress, token);
            var arData = await LoadArDataWithExit(routeDetail, progress, token);
            await LoadAvatarDataWithExit(routeDetail.RouteInfo.IsAr, progress, token);
            return TrainingScreenSettings.CreateTutorial(routeDetail, arData);
        }
    }

    /// <summary>
    /// Prepares spectating a route or event. It checks no subscription and does no event
    /// registration.
    /// </summary>
    public class WatchRouteTrainingPrepareController : BaseRouteTrainingPrepareController
    {
        public WatchRouteTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, IUserSubscriptionManager userSubscriptionManager, RouteManager routeManager,
            EventManager eventManager, ARManager arManager,
            IAvatarInfoManager avatarInfoManager, IAssetInstanceManager assetInstanceManager) : base(buildConfig, userManager, userSubscriptionManager, routeManager, eventManager, arManager,
            avatarInfoManager, assetInstanceManager)
        {
        }

        public override async Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            settings.EventData = await FetchEvent(settings, progress, token);

            if (settings.EventData != null)
            {
                settings.RouteId = settings.EventData.RouteId;
            }

            // Uses the base event check with explicit flags in place of the defaults the route
            // controller uses.
            CheckEvent(settings, false, false, true, false); 

            var routeDetail = await CheckRouteWithExit(settings.RouteId, progress, token);
            var arData = await LoadArDataWithExit(routeDetail, progress, token);
            await LoadAvatarDataWithExit(routeDetail.RouteInfo.IsAr, progress, token);

            var serverInfo = await GetWatchingMultiplayerServerWithExit(settings, progress, token);
            // The multi-lap helper is called even when there is no event, in which case it
            // receives null event data.
            return TrainingScreenSettings.CreateSpectator(CheckAndCreateMultiLapRoute(routeDetail, settings.EventData), arData, serverInfo, settings.EventData);
        }

        private async Task<MultiplayerServerInfo> GetWatchingMultiplayerServerWithExit(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            progress?.Invoke(TrainingPrepareProgressState.SettingMultiplayer, 0);
            if (settings.EventData != null)
            {
                return await GetOnlineRaceMultiplayerServerWithExit(settings, token);
            }

            var serverInfo = await MultiplayerServerInfoDownloader.GetRoute(settings.RouteId, token);
            token.ThrowIfCancellationRequested();
            // Spectating needs a server, so a null download fails here, which ride preparation
            // does not do.
            if (serverInfo == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.MultiplayerServerCheckFailed, $"Downloading multiplayer server info failed for route :{settings.RouteId}", I18n.Dashboard.Get("multiplayerConnectionFailedErrorMessage"));
            }

            return serverInfo;
        }
    }

    /// <summary>
    /// Prepares a workout ride. It loads or builds the workout first and then runs the shared
    /// subscription, route, AR and avatar steps.
    /// </summary>
    public class WorkoutTrainingPrepareController : TrainingPrepareController
    {
        private readonly Workout.WorkoutManager workoutManager;

        public WorkoutTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, IUserSubscriptionManager userSubscriptionManager, RouteManager routeManager, Workout.WorkoutManager workoutManager, ARManager arManager, IAvatarInfoManager avatarInfoManager, IAssetInstanceManager assetInstanceManager) : base(buildConfig, userManager, userSubscriptionManager, routeManager, arManager, avatarInfoManager, assetInstanceManager)
        {
            this.workoutManager = workoutManager;
        }

        public override async Task<TrainingScreenSettings> CheckAndPrepareTrainingSettings(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            Workout.WorkoutData workout;
            // FTP-test workouts are built locally from the target FTP rather than downloaded.
            if (Workout.WorkoutManager.IsFtpTest(settings.WorkoutId))
            {
                if (settings.TargetFtp == TrainingPrepareSettingsData.InvalidFtp)
                {
                    // The message shows the allowed FTP range from UserData.MmdFtp.
                    throw new EnterWorkoutException(FailReason.InvalidFtp, "Unable to start workout, invalid FTP", I18n.Workout.Get("targetFtpOutOfRangeErrorMessage", UserData.MmdFtp.Min, UserData.MmdFtp.Max));
                }

                workout = Workout.WorkoutManager.CreateFtpTest(settings.WorkoutId, settings.TargetFtp);
            }
            else
            {
                workout = await workoutManager.GetFreshWorkoutAsync(settings.WorkoutId, token);
            }

            if (workout == null)
            {
                throw new EnterWorkoutException(FailReason.LoadWorkoutFailed, "Unable to start workout, loading workout failed", I18n.Workout.Get("workoutLoadFailed"));
            }

            // Slope workouts are rejected even after a successful load.
            if (workout.Type == Workout.WorkoutType.Slope)
            {
                throw new EnterWorkoutException(FailReason.WorkoutTypeNotSupported, "Unable to start slope workout, not supported yet", I18n.Workout.Get("workoutTypeNotSupported"));
            }

            // Runs after the workout checks, so workout errors surface before subscription errors.
            await CheckSubscriptionWithExit(settings);
            var routeDetail = await CheckRouteWithExit(settings.RouteId, progress, token);
            var arData = await LoadArDataWithExit(routeDetail, progress, token);
            await LoadAvatarDataWithExit(routeDetail.RouteInfo.IsAr, progress, token);

            return TrainingScreenSettings.CreateWorkout(workout, routeDetail, arData, settings.TrialChallengeTask, settings.SessionId);
        }
    }
}
