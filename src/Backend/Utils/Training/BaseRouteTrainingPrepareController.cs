using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.AR;
using PeldaRia.Configurations;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;

namespace Sydenor.Backend.Utils.Training
{
    /// <summary>
    /// The checks shared by riding and watching a route: the event is fetched fresh, its state is
    /// checked against what the member is about to do, a multi-lap event gets its route laid out
    /// lap after lap, and an event's multiplayer server must be known.
    /// </summary>
    public abstract class BaseRouteTrainingPrepareController : TrainingPrepareController
    {
        protected readonly EventManager eventManager;

        protected BaseRouteTrainingPrepareController(IBuildConfig buildConfig, IUserManager userManager, IUserSubscriptionManager userSubscriptionManager,
            RouteManager routeManager, EventManager eventManager, ARManager arManager, IAvatarInfoManager avatarInfoManager,
            IAssetInstanceManager assetInstanceManager)
            : base(buildConfig, userManager, userSubscriptionManager, routeManager, arManager, avatarInfoManager, assetInstanceManager)
        {
            this.eventManager = eventManager;
        }

        /// <summary>
        /// The settings' event as the API has it now; null when the settings name no event.
        /// </summary>
        protected async Task<EventData> FetchEvent(TrainingPrepareSettingsData settings, Action<TrainingPrepareProgressState, float> progress, CancellationToken token)
        {
            if (settings.EventData == null)
            {
                return null;
            }

            progress?.Invoke(TrainingPrepareProgressState.LoadingEventData, 0);
            var fresh = settings.EventData.Type == EventType.GroupRide
                ? await eventManager.GetGroupRideDetailFromApi(settings.EventData.Id, token)
                : await eventManager.GetOnlineRaceDetailFromApi(settings.EventData.Id, token);
            token.ThrowIfCancellationRequested();
            if (fresh == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed, $"Event {settings.EventData.Id} cannot be loaded",
                    I18n.Dashboard.Get("onlineRaceDataDownloadFailedErrorMessage"));
            }
            return fresh;
        }

        /// <summary>
        /// Refuses an event the member cannot enter: one that has finished, one the member is not
        /// registered for or has already finished, or a smart-trainer-only event without a
        /// controllable trainer. Each check can be turned off; without an event nothing is checked.
        /// </summary>
        protected void CheckEvent(TrainingPrepareSettingsData settings, bool checkRegistration = true, bool checkRiderFinished = true,
            bool checkEventFinished = true, bool checkSmartTrainer = true)
        {
            var eventData = settings.EventData;
            if (eventData == null)
            {
                return;
            }

            if (checkEventFinished && eventData.Status == EventStatus.Finished)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailedEventFinished, $"Event {eventData.Id} has finished",
                    I18n.Dashboard.Get("onlineRaceAlreadyFinishedErrorMessage"));
            }

            var userId = CurrentUser.Id;
            if (checkRegistration && !eventData.IsUserRegistered(userId))
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailedNotRegistered, $"User {userId} is not registered to event {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceUserNotRegisteredMessage"));
            }

            var rider = eventData.Racers?.FirstOrDefault(r => r.UserId == userId);
            if (checkRiderFinished && rider != null
                && (rider.Status == EventRiderStatus.Finished || rider.Status == EventRiderStatus.Dnf))
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailedRiderFinished, $"User {userId} has already finished event {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceRiderAlreadyFinishedErrorMessage"));
            }

            if (checkSmartTrainer && eventData.SmartTrainersOnly && !settings.HasResistanceController)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailedSmartTrainer, $"Event {eventData.Id} is for smart trainers only",
                    I18n.Dashboard.Get("onlineRaceRequiresSmartTrainerWarn"));
            }
        }

        /// <summary>
        /// For a multi-lap event, the route laid out Laps times in a row: geometry, video points and
        /// splits repeat with each lap's distance added, and each lap but the last ends with a lap
        /// finish. Any other route comes back unchanged.
        /// </summary>
        protected RouteDetailData CheckAndCreateMultiLapRoute(RouteDetailData routeDetail, EventData eventData)
        {
            if (eventData == null || !eventData.IsMultiLap || eventData.Laps <= 1 || routeDetail?.RouteInfo == null)
            {
                return routeDetail;
            }

            var lapLength = routeDetail.RouteInfo.Length;
            var route = fastJSON.JSON.DeepCopy(routeDetail);
            route.RouteInfo.IsMultiLap = true;
            route.RouteInfo.SetLapLength(lapLength);
            route.RouteInfo.SetLapUpclimb(routeDetail.RouteInfo.Upclimb);
            route.RouteInfo.Length = lapLength * eventData.Laps;
            route.RouteInfo.Upclimb = routeDetail.RouteInfo.Upclimb * eventData.Laps;

            route.Geometry = new List<RouteGeometryPointData>();
            route.VideoPoints = new List<RouteVideoPointData>();
            route.Splits = new List<RouteDetailSplitData>();
            for (var lap = 0; lap < eventData.Laps; lap++)
            {
                var offset = lap * lapLength;
                foreach (var point in routeDetail.Geometry ?? new List<RouteGeometryPointData>())
                {
                    // The start of a later lap is the previous lap's end point.
                    if (lap > 0 && point.Distance <= 0)
                    {
                        continue;
                    }
                    route.Geometry.Add(new RouteGeometryPointData
                    {
                        Latitude = point.Latitude,
                        Longitude = point.Longitude,
                        Altitude = point.Altitude,
                        Distance = point.Distance + offset
                    });
                }
                foreach (var point in routeDetail.VideoPoints ?? new List<RouteVideoPointData>())
                {
                    route.VideoPoints.Add(new RouteVideoPointData { Distance = point.Distance + offset, VideoTime = point.VideoTime });
                }
                foreach (var split in routeDetail.Splits ?? new List<RouteDetailSplitData>())
                {
                    route.Splits.Add(new RouteDetailSplitData { Distance = split.Distance + offset, Name = split.Name });
                }
                if (lap < eventData.Laps - 1)
                {
                    var lapFinish = new RouteDetailSplitData { Distance = offset + lapLength, Name = I18n.Training.Get("lapLabel") + " " + (lap + 1) };
                    lapFinish.SetLapFinish(true, lap);
                    route.Splits.Add(lapFinish);
                }
            }
            return route;
        }

        /// <summary>
        /// The multiplayer server of the settings' event; an event cannot go on without one.
        /// </summary>
        protected async Task<MultiplayerServerInfo> GetOnlineRaceMultiplayerServerWithExit(TrainingPrepareSettingsData settings, CancellationToken token)
        {
            var serverInfo = await MultiplayerServerInfoDownloader.GetOnlineRace(settings.EventData.Id, token);
            token.ThrowIfCancellationRequested();
            if (serverInfo == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.MultiplayerServerCheckFailed, $"Downloading multiplayer server info failed for event: {settings.EventData.Id}",
                    I18n.Dashboard.Get("multiplayerConnectionFailedErrorMessage"));
            }
            return serverInfo;
        }
    }
}
