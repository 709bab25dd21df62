/*
 * Drives the post-workout summary screen. Backend services come from the IoC container in Awake,
 * and SetActivityData supplies the training, activity, FTP result and analytics. The activity is
 * then saved or discarded, either by the user or by a CompApp CloseSummary message. Saving uploads
 * the activity, attaches snapshots when possible and refreshes challenges. The career session and
 * analytics are handled at once, without waiting for the upload. When the screen is pushed, a
 * coroutine first shows a level-up screen and then a personal-records screen, each only if its
 * image composes, and waits for each one to close before moving on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.PersonalRecords;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Activity.PreSummaryScreen;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Training;
using Sydenor.UI.Workout.Chart;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Workout.Activity
{
    public class ActivityDetailScreenController : AppScreenController,
        IHandle<CompAppActionMessage<CompAppCloseSummaryData>>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private ActivityDetailScreenBase screen;

        private WorkoutTraining training;
        private IUserManager userManager;
        private CareerManager careerManager;
        private ITrainingAnalytics trainingAnalytics;
        private IActivityManager activityManager;
        private IChallengeManager challengeManager;
        private ISignalRAppStateProvider signalRAppStateProvider;
        private IPersonalRecordsManager personalRecordsManager;
        private RouteManager routeManager;

        /// <summary>
        /// Activity passed in by SetActivityData; the level-up and personal-records screens both
        /// read it.
        /// </summary>
        private ActivityData activityData;
        private HttpRequestManager requestManager;
        private ISessionSnapshotManager sessionSnapshotManager;

        /// <summary>
        /// Set by SetActivityData; UpdateFtp reads NewValue from it, so it must be non-null before
        /// UpdateFtp is called.
        /// </summary>
        public ActivityFtpTestResult ActivityFtpTestResult { get; private set; }

        /// <summary>
        /// Raw level-up capture and its level change. ShowLevelUpScreen consumes it and resets it,
        /// and skips the screen when the texture is null.
        /// </summary>
        public (Texture2D, CareerLevelChange) LevelUpScreenshot { get; set; }

        /// <summary>
        /// Resolves the services once from the IoC container; trainingAnalytics is not resolved
        /// here and only arrives through SetActivityData.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            screen = GetComponent<ActivityDetailScreenBase>();

            userManager = IoC.Get<IUserManager>();
            careerManager = IoC.Get<CareerManager>();
            challengeManager = IoC.Get<IChallengeManager>();
            activityManager = IoC.Get<IActivityManager>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            personalRecordsManager = IoC.Get<IPersonalRecordsManager>();
            routeManager = IoC.Get<RouteManager>();
            requestManager = IoC.Get<HttpRequestManager>();
            sessionSnapshotManager = IoC.Get<ISessionSnapshotManager>();
        }

        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);
            // The summary coroutine starts only when OnAppear reports a push, so other appearances
            // do not replay the level-up and records screens.
            if (pushed) StartCoroutine(PreSummaryScreens());
        }

        public override void OnClose()
        {
            // Ends the training session state in the SignalR app-state provider before the base
            // close logic runs.
            signalRAppStateProvider.EndTrainingSessionState();
            base.OnClose();
        }

        /// <summary>
        /// Async void and fire-and-forget. It waits for the training's saved activity, and if there
        /// is none, nothing is saved or sent. The upload runs in the background through AsyncCall,
        /// so the career session save and the analytics send with true happen right away, even if
        /// the upload later fails.
        /// </summary>
        public async void SaveWorkout(List<string> snapshots = null)
        {
            ActivityData savedActivity = await training.GetSavedActivity();
            if (savedActivity == null) return;
            SaveInternalAsync(savedActivity, snapshots).AsyncCall();
            careerManager.SaveSession(training.CareerSession);
            trainingAnalytics.Send(true);
        }

        /// <summary>
        /// Uploads the activity and continues with the returned copy, whose ServerId decides
        /// whether snapshots can be attached. Exceptions from the upload or the challenge refresh
        /// are logged and swallowed, so a failed upload skips the later steps without reaching the
        /// caller.
        /// </summary>
        private async Task SaveInternalAsync(ActivityData activityData, List<string> snapshots = null)
        {
            if (activityData == null) throw new NullReferenceException($"No activity manager specified!");
            try
            {
                activityData = await activityManager.UploadActivityAsync(activityData);

                if (!string.IsNullOrEmpty(activityData.ServerId))
                {
                    // A null or empty snapshot list skips the upload, since null?.Count > 0 is
                    // false. Two snapshots with a ServerId present are uploaded against that
                    // ServerId and the SessionId string, without being awaited.
                    if (snapshots?.Count > 0)
                    {
                        sessionSnapshotManager
                            .UploadSnapshots(activityData.ServerId, activityData.SessionId.ToString(), snapshots)
                            .AsyncCall();
                    }
                }

                // Challenges reload even when ServerId is empty; after ForceReload the code waits
                // one second before fetching fresh challenges.
                challengeManager.ForceReload();
                await Task.Delay(1000);
                await challengeManager.GetFreshChallengesAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, "SaveInternalAsync has thrown an exception.");
            }
        }

        /// <summary>
        /// Mirrors SaveWorkout: with no saved activity it returns early, otherwise it deletes the
        /// local activity, deletes the career session and sends analytics with false.
        /// </summary>
        public async void DiscardWorkout()
        {
            ActivityData savedActivity = await training.GetSavedActivity();
            if (savedActivity == null)
                return;

            DiscardInternal(savedActivity);
            careerManager.DeleteSession(training.CareerSession);
            trainingAnalytics.Send(false);
        }

        private void DiscardInternal(ActivityData activityData)
        {
            if (activityData == null)
                throw new NullReferenceException($"No activity manager specified!");

            activityManager.Delete(activityData);
        }

        /// <summary>
        /// Writes the FTP test's new value onto the user through the user manager's save callback.
        /// </summary>
        public void UpdateFtp()
        {
            userManager.Save((u) => { u.Ftp = ActivityFtpTestResult.NewValue; });
        }

        /// <summary>
        /// Must run before saving, discarding or the pre-summary coroutine, since those read
        /// training, activityData and trainingAnalytics set here. It also titles the screen with
        /// the workout name and hands rider, activity, workout, effort data and FTP result to the
        /// screen.
        /// </summary>
        public void SetActivityData(WorkoutTraining training, ActivityData activity,
            WorkoutEffortPlotData effortData, ActivityFtpTestResult ftpResult,
            ITrainingAnalytics trainingAnalytics)
        {
            this.training = training;
            activityData = activity;
            ActivityFtpTestResult = ftpResult;
            this.trainingAnalytics = trainingAnalytics;

            screen.DisplayName = training.Workout.Name;
            activityData = activity;
            screen.Set(training.MainRider, activity, training.Workout, effortData, ftpResult);
        }

        public void SetCareerPoints(int ridePoints, int bonusPoints)
        {
            screen.SetCareerPoints(ridePoints, bonusPoints);
        }

        /// <summary>
        /// Other action types are ignored. Save true saves with the message's snapshots, and false
        /// discards. The screen closes as soon as the call returns, without waiting for the async
        /// save or discard to finish.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppCloseSummaryData>>.Handle(
            CompAppActionMessage<CompAppCloseSummaryData> message)
        {
            if (message.Action != CompAppIncomingActionType.CloseSummary) return;

            if (message.Data.Save)
                SaveWorkout(message.Data.Snapshots);
            else
                DiscardWorkout();

            screen.Close();
        }

        #region Presummary Controller

        /// <summary>
        /// Runs the two optional screens in order. Each nested coroutine waits until its own screen
        /// closes, so the records screen appears only after the level-up screen is dismissed or
        /// skipped.
        /// </summary>
        public IEnumerator PreSummaryScreens()
        {
            yield return ShowLevelUpScreen();
            yield return ShowPersonalRecordsScreen();
        }

        private IEnumerator ShowLevelUpScreen()
        {
            if (LevelUpScreenshot.Item1 == null) yield break;
            // Copies and then clears the property, so the same capture is not shown again if the
            // coroutine runs a second time.
            var rawScreenshot = LevelUpScreenshot;
            LevelUpScreenshot = default;

            // The composer runs as a coroutine and hands the finished texture to the callback; a
            // null result means composition failed.
            var composer = gameObject.AddComponent<LevelUpScreenshotComposer>();
            Texture2D resultImage = null;
            yield return composer.Compose(rawScreenshot.Item1, rawScreenshot.Item2, screenshot =>
            {
                resultImage = screenshot;
            });

            if (resultImage == null) yield break; // if composition failed we skip this screen

            bool screenClosed = false;
            LevelUpScreenBase levelupScreen = UIScreen.CreateScreen<LevelUpScreenBase,
                LevelUpScreenDesktop,
                LevelUpScreenMobile,
                LevelUpScreenDesktop>();
            ScreensController.Push(levelupScreen);
            // On close the composed texture is destroyed to release it, and the flag lets the
            // WaitUntil below finish.
            levelupScreen.OnClose.AddListener(() =>
            {
                Destroy(resultImage);
                resultImage = null;
                screenClosed = true;
            });
            levelupScreen.SetScreenshot(resultImage, rawScreenshot.Item2, activityData);

            yield return new WaitUntil(() => screenClosed);
        }

        private IEnumerator ShowPersonalRecordsScreen()
        {
            // Record analysis is a Task, so the coroutine polls IsCompleted each frame and then
            // waits for the end of the frame before reading Result.
            var recordsTask = personalRecordsManager.AnalyzeActivityForRecordsAsync(activityData, training.MainRider);
            yield return new WaitUntil(() => recordsTask.IsCompleted);
            yield return new WaitForEndOfFrame();

            var records = recordsTask.Result;
            if (records == null || records.Count == 0) yield break;

            var routeInfo = routeManager.GetRouteInfo(training.RouteId);
            // Swaps the small thumbnail file name for the larger one, so a URL ending in
            // thumbnail_313x147.png ends in thumbnail_645x300.png instead; URLs without that name
            // pass through unchanged. A missing route or VideoScreen gives null and skips the
            // screen.
            var routeThumbnail = routeInfo?.VideoScreen?.Replace("thumbnail_313x147.png", "thumbnail_645x300.png");

            if (routeThumbnail == null) yield break;

            PersonalRecordsImageComposer composer = gameObject.AddComponent<PersonalRecordsImageComposer>();
            Texture2D resultImage = null;
            // The composer gets the route thumbnail URL, the records and the user's unit system,
            // and returns the texture through the callback.
            yield return composer.Compose(routeThumbnail, records, userManager.GetUser().UnitSystem, screenshot =>
            {
                resultImage = screenshot;
            });

            if (resultImage == null) yield break; // if composition failed we skip this screen

            bool screenClosed = false;
            PersonalRecordsScreenBase personalRecordsScreen = UIScreen.CreateScreen<PersonalRecordsScreenBase,
                PersonalRecordsScreenDesktop,
                PersonalRecordsScreenMobile,
                PersonalRecordsScreenDesktop>();
            ScreensController.Push(personalRecordsScreen);
            personalRecordsScreen.OnClose.AddListener(() =>
            {
                Destroy(resultImage);
                resultImage = null;
                screenClosed = true;
            });
            personalRecordsScreen.SetData(resultImage, activityData, records);

            yield return new WaitUntil(() => screenClosed);
        }
        #endregion
    }
}
