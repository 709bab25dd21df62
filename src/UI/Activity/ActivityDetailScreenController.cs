/*
 * Builds the post-ride summary from a finished ride and keeps it current afterwards. After Awake
 * resolves the services, SetActivityData fills the screen with title, stats, route, rating, zones,
 * upload state, live segments, optional multi-lap or power-savings results and career points, and
 * copies averages, totals and points into signalRActivityData. On push, a coroutine shows a
 * level-up image and then a personal-records image, each waiting until its own screen closes. The
 * message handlers, the coroutine and the callbacks read activityData, routeId and routeRider as
 * SetActivityData left them. Closing ends the training session state.
 */
using Caliburn.Micro;
using UnityEngine.Events;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Activity.Model;
using UnityEngine;
using Sydenor.UI.Common.Screens;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Training;
using Sydenor.UI.Activity.PreSummaryScreen;
using Sydenor.Backend.Career.Session;
using System.Collections;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Api;
using System.Threading;
using Sydenor.Backend.PersonalRecords;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Route.Detail;
using PeldaRia.Utils.Units;
using PeldaRia.UI;
using Sydenor.Backend.Activity;
using Sydenor.Backend.User;
using Sydenor.UI.Activity.MultiLap;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenController : AppScreenController, IHandle<RouteDetailRefreshedMessage>, IHandle<ActivityUploadStatusMessage>, IHandle<CompAppActionMessage<CompAppCloseSummaryData>>
    {
        /// <summary>
        /// Read from the user on every access, so views always get the unit system the user has at
        /// that moment.
        /// </summary>
        private UnitSystem UnitSystem => user.UnitSystem;
        /// <summary>
        /// Set in SetActivityData when a multi-lap or power-savings result is given; the desktop
        /// screen reads it in SetCareer to switch to a compact career view.
        /// </summary>
        public bool UseCompactViews { get; private set; } = false;
        /// <summary>
        /// Raw screenshot plus level change, used once by ShowLevelUpScreen; a null texture means
        /// no level-up screen is shown.
        /// </summary>
        public (Texture2D, CareerLevelChange) LevelUpScreenshot { get; set; }

        public AppTrainingSessionSummaryData SignalRActivityData => signalRActivityData;

        private ActivityDetailScreenBase screen;
        /// <summary>
        /// One instance for the controller's lifetime; SetActivityData and SetActivityInfo replace
        /// its Averages, Totals and CareerPoints.
        /// </summary>
        private readonly AppTrainingSessionSummaryData signalRActivityData = new AppTrainingSessionSummaryData();
        private RouteManager routeManager;
        private IActivityManager activityManager;
        private Sydenor.Backend.Challenge.IChallengeManager challengeManager;
        private UserData user;
        private ActivityData activityData;
        private MySydenorUris mySydenorUris;
        private ISignalRAppStateProvider signalRAppStateProvider;
        private SydenorComUrlProvider urlProvider;
        /// <summary>
        /// Taken from the route detail in SetActivityData and used for favourites, rating, route
        /// refresh filtering and the personal-records thumbnail lookup.
        /// </summary>
        private int routeId;
        private IPersonalRecordsManager personalRecordManager;
        private RouteRider routeRider;

        protected override void Awake()
        {
            base.Awake();
            screen = GetScreen<ActivityDetailScreenBase>();
            routeManager = IoC.Get<RouteManager>();
            activityManager = IoC.Get<IActivityManager>();
            challengeManager = IoC.Get<Sydenor.Backend.Challenge.IChallengeManager>();
            user = IoC.Get<IUserManager>().GetUser();
            mySydenorUris = IoC.Get<MySydenorUris>();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            personalRecordManager = IoC.Get<IPersonalRecordsManager>();
        }

        protected override void Start()
        {
            base.Start();
            challengeManager.ForceReload();
        }

        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);
            // The pre-summary sequence starts only when pushed is true; an appearance with pushed
            // false does not start it again.
            if (pushed)
            {
                StartCoroutine(PreSummaryScreens());
            }
        }

        public void SetActivityData(ActivityData data, ActivityUploadState uploadState, RouteRider rider, double trainingTime, int sydenorPoints, int bonusSydenorPoints, ActivityLiveSegmentResultsData liveSegmentsResults, MultiLapResultData multiLapResult = null, PowerSavingsResultData powerSavingsResult = null)
        {
            activityData = data ?? throw new System.ArgumentNullException(nameof(data));
            routeRider = rider;
            if (rider == null)
                throw new System.ArgumentNullException(nameof(rider));
            // A missing RouteId looks up route id 0 (default); a null result aborts with an
            // exception before any view is filled.
            var route = routeManager.GetRouteDetail(activityData.RouteId ?? default);
            if (route == null)
                throw new System.ArgumentNullException(nameof(route), "Unable to get route from manager");
            // Either optional result switches to compact views, e.g. a multi-lap ride with no
            // power-savings data still gets compact views.
            UseCompactViews = multiLapResult != null || powerSavingsResult != null;
            routeId = route.Id;

            SetActivityTitle(route);
            SetActivityInfo(rider, trainingTime);
            SetRouteData(route);
            SetRating();
            SetZonesData(rider);
            SetUploadState(uploadState);
            // Missing route info counts as zero live segments on the route.
            SetLiveSegments(liveSegmentsResults, route?.RouteInfo?.LiveSegmentsCount ?? 0);
            if (multiLapResult != null)
            {
                SetMultiLapResult(multiLapResult);
            }
            if (powerSavingsResult != null)
            {
                SetPowerSavingsResult(powerSavingsResult, data.ActivityType);
            }

            // Completion coins are granted only when RouteCompletionPercentage equals exactly 1; a
            // value of 0.99 passes 0 coins.
            screen.SetCareer(sydenorPoints, bonusSydenorPoints, activityData.RouteCompletionPercentage == 1 ? route.RouteInfo.CoinsForCompletion : 0);
            // Only ride and bonus points are mirrored here; completion coins are not.
            signalRActivityData.CareerPoints = new AppTrainingSessionSummaryCareerPointsData
            {
                Bonus = bonusSydenorPoints,
                Ride = sydenorPoints,
            };
        }

        public override void OnClose()
        {
            signalRAppStateProvider.EndTrainingSessionState();
            base.OnClose();
        }

        public float GetRouteProgress(Sydenor.Backend.Route.Info.RouteInfoData route)
        {
            return routeManager.GetRouteProgress(route);
        }

        void IHandle<CompAppActionMessage<CompAppCloseSummaryData>>.Handle(CompAppActionMessage<CompAppCloseSummaryData> message)
        {
            // Other comp-app actions delivered with this payload are ignored.
            if (message.Action != CompAppIncomingActionType.CloseSummary) return;
            screen.Close();
        }

        private void SetMultiLapResult(MultiLapResultData resultData)
        {
            screen.SetMultiLapResult(resultData);
        }

        private void SetPowerSavingsResult(PowerSavingsResultData resultData, ActivityTrainingType trainingType)
        {
            // InstantRide gets the paced-ride title; every other training type gets the group-ride
            // title.
            var title = trainingType == ActivityTrainingType.InstantRide ? I18n.Other.Get("pacedRidePerformanceTitle") : I18n.Other.Get("gorupRidePerformanceTitle");
            screen.SetPowerSavingsResult(resultData, title);
        }

        private void SetActivityTitle(RouteDetailData route)
        {
            // Falls back to the route name when the activity title is null or empty.
            screen.SetTitle(route.RouteInfo.CountryCode, string.IsNullOrEmpty(activityData.Title) ? route.RouteInfo.Name : activityData.Title);
        }

        private void SetRating()
        {
            screen.SetRatingView(UpdateRouteRating);
        }

        private void SetActivityInfo(RouteRider rider, double trainingTime)
        {
            // Each average is NaN when the rider has no sample buffer for that attribute.
            var heartRateAvg = GetAverageValue(rider, SydenorAttribute.HeartRate);
            var powerAvg = GetAverageValue(rider, SydenorAttribute.Power);
            var speedAvg = GetAverageValue(rider, SydenorAttribute.Speed);
            // Altitude uses the maximum sample, not the average.
            var altitude = GetMaxValue(rider, SydenorAttribute.Altitude);
            var work = rider.Work;

            var averages = new AppTrainingSessionSummaryAvarageData
            {
                HeartRate = heartRateAvg,
                Power = powerAvg,
                Speed = speedAvg,
            };

            var totals = new AppTrainingSessionSummaryTotalData
            {
                Time = activityData.ElapsedTimeInSeconds,
                Distance = activityData.TraveledDistanceInMetres,
            };

            // Cadence is read after the initializer and added to the averages separately, with the
            // same NaN fallback.
            var cadenceAvg = GetAverageValue(rider, SydenorAttribute.Cadence);
            averages.Cadence = cadenceAvg;

            screen.SetActivityInfoCycling(
                activityData.StartTimeUtc.ToLocalTime(),
                GetDifficulty(work),
                rider.TrainingStressScore,
                rider.IntensityFactor,
                heartRateAvg,
                cadenceAvg,
                powerAvg,
                speedAvg,
                UnitSystem,
                activityData.ElapsedTimeInSeconds,
                trainingTime,
                activityData.TraveledDistanceInMetres,
                altitude,
                rider.Climb,
                work
                );

            signalRActivityData.Averages = averages;
            signalRActivityData.Totals = totals;
        }

        private void SetUploadState(ActivityUploadState uploadState)
        {
            // The initial state always wires Reupload; later status messages wire it only for
            // errors.
            screen.SetUploadState(uploadState, activityData.ServerId, ShowActivityDetail, Reupload);
        }

        /// <summary>
        /// Returns two nulls when the buffer is missing, has no valid samples, or the user has no
        /// zones for the attribute; the screen then receives nulls for that attribute.
        /// </summary>
        private (List<double> time, List<double> percent) GetZonesTimeAndPercent(RouteRider rider, SydenorAttribute attribute)
        {
            List<double> zonesTime = null;
            List<double> zonesPercent = null;
            ActivityValuesBuffer buffer = rider.GetSamplesBuffer(attribute);
            var userZones = user.GetZonesForAttribute(attribute);
            if (buffer != null && buffer.ValidCount > 0 && userZones != null)
            {
                zonesTime = ActivityHelper.GetTimeInZones(userZones, buffer.Samples);
                zonesPercent = ActivityHelper.GetPercentTimeInZones(userZones, buffer.Samples);
            }
            return (zonesTime, zonesPercent);
        }

        private void SetZonesData(RouteRider rider)
        {
            var powerZones = GetZonesTimeAndPercent(rider, SydenorAttribute.Power);
            var powerTimeInZones = powerZones.time;
            var powerPercentTimeInZones = powerZones.percent;
            var heartRateZones = GetZonesTimeAndPercent(rider, SydenorAttribute.HeartRate);
            var heartRateTimeInZones = heartRateZones.time;
            var heartRatePercentTimeInZones = heartRateZones.percent;
            screen.SetZones(powerTimeInZones, powerPercentTimeInZones, heartRateTimeInZones, heartRatePercentTimeInZones);
        }

        /// <summary>
        /// Favourite toggle callback from the route view; acts on routeId, not on the route passed
        /// to the view.
        /// </summary>
        private void SetFavouriteRoute(bool favourite)
        {
            if (favourite)
            {
                routeManager.AddToFavourites(routeId);
            }
            else
            {
                routeManager.RemoveFromFavourites(routeId);
            }
        }

        private void UpdateRouteRating(int rating)
        {
            routeManager.RateRoute(routeId, rating);
        }

        private void SetRouteData(RouteDetailData route)
        {
            if(screen != null)
                screen.SetRouteDetail(route, UnitSystem, SetFavouriteRoute);
        }

        private void SetLiveSegments(ActivityLiveSegmentResultsData liveSegmentsResults, int segmentsOnRoute)
        {
            screen.SetLiveSegments(liveSegmentsResults, segmentsOnRoute, UnitSystem, ShowConnectedApps);
        }

        private async void ShowConnectedApps()
        {
            var url = await urlProvider?.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.ConnectedApps);
            if (url == null) return;
            UIUtils.OpenUrl(url);
        }

        private async void ShowActivityDetail(string activityId)
        {
            string url;
            // A null or empty server id opens the training diary instead of a specific activity
            // page.
            if (string.IsNullOrEmpty(activityId))
            {
                url = await mySydenorUris.GetUrlForTrainingDiary();
            }
            else
            {
                url = await mySydenorUris.GetUrlForActivityDetail(activityId);
            }

            UIUtils.OpenUrl(url);
        }

        private void Reupload()
        {
            // Passes CancellationToken.None, so nothing here can cancel the upload.
            activityManager.UploadActivity(activityData, CancellationToken.None);
        }

        void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            // Refreshes for other routes are ignored.
            if (message.RouteId == routeId)
            {
                SetRouteData(message.RouteDetail);
            }
        }

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            // Only status updates for this activity's local id change the view; Reupload is
            // offered only when the new state is Error.
            if (activityData.LocalId == message.ActivityLocalId)
            {
                screen.SetUploadState(message.State, message.ActivityId, ShowActivityDetail, message.State == ActivityUploadState.Error ? Reupload : null);
            }
        }

        /// <summary>
        /// Maps work in joules to a difficulty from 0 to 10 by returning the first index whose kJ
        /// threshold exceeds the work. For 500000 J: 500 kJ is not below 0, 227.27 or 454.55 but is
        /// below 681.82, so the result is 3. Zero work gives 1, because the threshold at index 0 is
        /// 0 and 0 is not below 0.
        /// </summary>
        private static int GetDifficulty(double work)
        {
            // NaN fails every comparison and would fall through to 10, so it is mapped to 0 up
            // front.
            if (double.IsNaN(work)) return 0;
            // List of works for each level (list starting from ZERO and ends in position without number)
            double[] workForLevel = { 0, 227.27272727272725, 454.5454545454545, 681.8181818181818, 909.090909090909, 1136.3636363636363, 1818.181818181818, 2272.7272727272725, 2727.272727272727, 112232.72727272726 };

            for (int d = 0; d < workForLevel.Length; d++)
            {
                // Convert Joules to kJ.
                var convertedWork = work / 1000;
                // If work is below the level threshold
                if (convertedWork < workForLevel[d])
                {
                    return d;
                }
            }
            // Work at or above the last threshold gives 10, the array length.
            return workForLevel.Length;
        }

        private static double GetAverageValue(RouteRider rider, SydenorAttribute attribute)
        {
            // A missing buffer yields NaN rather than 0, so an absent sensor is not shown as a
            // real zero value.
            return rider.GetSamplesBuffer(attribute)?.Average ?? double.NaN;
        }

        private static double GetMaxValue(RouteRider rider, SydenorAttribute attribute)
        {
            return rider.GetSamplesBuffer(attribute)?.Maximum ?? double.NaN;
        }

        private IEnumerator PreSummaryScreens()
        {
            // Runs the two screens in sequence; the records screen cannot start until the level-up
            // screen has closed or been skipped.
            yield return ShowLevelUpScreen();
            yield return ShowPersonalRecordsScreen();
        }

        private IEnumerator ShowLevelUpScreen()
        {
            // Nothing to show unless a raw screenshot was supplied.
            if (LevelUpScreenshot.Item1 == null)
                yield break;

            var (rawScreenshot, change) = LevelUpScreenshot;
            // Cleared before composing, so the same screenshot is never shown twice.
            LevelUpScreenshot = default;

            var composer = AddComponent<LevelUpScreenshotComposer>();
            Texture2D resultImage = null;
            // The composer hands the image back through the callback; null means composition
            // produced nothing and the screen is skipped.
            yield return composer.Compose(rawScreenshot, change, screenshot => resultImage = screenshot);
            if (resultImage == null)
                yield break;

            var screenClosed = false;
            // This local screen shadows the screen field; it is a separate pushed screen, chosen
            // per platform.
            var screen = UIScreen.CreateScreen<LevelUpScreenBase, LevelUpScreenDesktop, LevelUpScreenMobile, LevelUpScreenDesktop>();
            ScreensController.Push(screen);
            // The composed texture is destroyed when the screen closes, and the flag releases the
            // wait below.
            screen.OnClose.AddListener(() =>
            {
                Destroy(resultImage);
                resultImage = null;
                screenClosed = true;
            });
            screen.SetScreenshot(resultImage, change, activityData);
            yield return new WaitUntil(() => screenClosed);
        }

        private IEnumerator ShowPersonalRecordsScreen()
        {
            var recordsTask = personalRecordManager.AnalyzeActivityForRecordsAsync(activityData, routeRider);
            // Polls the task each frame instead of blocking the main thread, then waits one more
            // frame end before reading Result.
            yield return new WaitUntil(() => recordsTask.IsCompleted);
            yield return new WaitForEndOfFrame();

            var records = recordsTask.Result;
            if (records == null || records.Count == 0)
                yield break;
            // Swaps the thumbnail size in the URL for the larger variant; a URL without that
            // substring is used unchanged, and a missing route or video screen skips the screen.
            var videoScreen = routeManager.GetRouteInfo(routeId)?.VideoScreen?.Replace("thumbnail_313x147.png", "thumbnail_645x300.png");
            if (videoScreen == null)
                yield break;

            var composer = AddComponent<PersonalRecordsImageComposer>();
            Texture2D resultImage = null;
            yield return composer.Compose(videoScreen, records, user.UnitSystem, screenshot => resultImage = screenshot);
            if (resultImage == null)
                yield break;

            var screenClosed = false;
            var screen = UIScreen.CreateScreen<PersonalRecordsScreenBase, PersonalRecordsScreenDesktop, PersonalRecordsScreenMobile, PersonalRecordsScreenDesktop>();
            ScreensController.Push(screen);
            screen.OnClose.AddListener(() =>
            {
                Destroy(resultImage);
                resultImage = null;
                screenClosed = true;
            });
            screen.SetData(resultImage, activityData, records);
            yield return new WaitUntil(() => screenClosed);
        }
    }
}
