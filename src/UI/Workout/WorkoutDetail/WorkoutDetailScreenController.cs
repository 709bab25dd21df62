/*
 * Drives the workout detail screen, from showing a workout to starting its training session. Set
 * stores the workout, category, target FTP and plan state, then fills the screen with the workout,
 * its recommended route, the user's efforts and similar workouts. Route details either come from
 * the route cache or arrive later through Handle, which matches them by routeId.
 * CheckAndShowWorkoutTrainingScreen starts training: it checks devices, shows a loading screen,
 * prepares settings and pushes the training screen, whose result callback cleans up.
 * startCancellationTokenSource is the shared marker of a start in progress: a second start is
 * refused and route refreshes are ignored while it is set.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Training;
using Sydenor.UI.Localizations;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.SelectRoute;
using Sydenor.UI.Workout.Training;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutDetailScreenController : AppScreenController, IHandle<RouteDetailRefreshedMessage>
    {
        /// <summary>
        /// A stored user FTP equal to this value is treated as unset. Set then replaces it with the
        /// estimate, so a stored 150 and an estimate of 210 save 210.
        /// </summary>
        private const int DefaultFtp = 150;

        public int UserFtp { get; private set; }
        public int EstimatedFtp { get; private set; }
        public RouteInfoViewController RouteInfoViewController { get; set; }

        private Sydenor.Backend.Workout.WorkoutManager workoutManager;
        private RouteManager routeManager;
        private IUserManager userManager;
        private Sydenor.Backend.AR.ARManager arManager;
        private IUserSubscriptionManager userSubscriptionManager;
        private Sydenor.Backend.Avatar.IAvatarInfoManager avatarInfoManager;
        private Sydenor.Backend.AR.Avatar.IAssetInstanceManager assetInstanceManager;

        private Sydenor.Backend.Training.Analytics.ITrainingAnalyticsManager trainingAnalyticsManager;
        private IChallengeManager challengeManager;
        private DeviceSetManager deviceSetManager;
        private ISignalRAppStateProvider signalRAppStateProvider;

        private UserData user;
        private WorkoutDetailScreenBase screen;
        private WorkoutFlashMessage deviceNotAllowedFlashMessage;
        /// <summary>
        /// Non-null while this controller's training loading screen is shown. It stops a second
        /// loading screen from being created and decides whether the training screen is inserted or
        /// pushed.
        /// </summary>
        private Sydenor.UI.Dashboard.Loading.TrainingLoadingScreenBase loadingScreen;

        private WorkoutData workout;
        private RouteDetailData routeDetail;
        /// <summary>
        /// The route that training will use. It comes from the workout's recommendation, the
        /// default route or the user's pick in ChangeRoute, and Handle compares incoming messages
        /// against it.
        /// </summary>
        private int routeId;
        /// <summary>
        /// -1 means no category, so Set loads neither efforts nor similar workouts.
        /// </summary>
        private int categoryId = -1;
        /// <summary>
        /// -1 means no target FTP. The value is copied into the training settings as is.
        /// </summary>
        private int targetFtp = -1;
        private TrainingPlanState? trainingPlanState;
        /// <summary>
        /// Kept alongside the source so the same token can go to both the prepare controller and
        /// the training screen. It is reset to CancellationToken.None on release.
        /// </summary>
        private CancellationToken startCancellationToken;
        /// <summary>
        /// Non-null from the moment a training start begins until
        /// ReleaseStartCancellationTokenSource runs. Its presence blocks a second start and makes
        /// Handle ignore route refreshes.
        /// </summary>
        private CancellationTokenSource startCancellationTokenSource;


        /// <summary>
        /// Resolves every service through IoC and caches the user once. Later reads such as
        /// user.Ftp in Set use this cached object.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            workoutManager = IoC.Get<Sydenor.Backend.Workout.WorkoutManager>();
            userManager = IoC.Get<IUserManager>();
            routeManager = IoC.Get<RouteManager>();
            arManager = IoC.Get<Sydenor.Backend.AR.ARManager>();
            userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
            avatarInfoManager = IoC.Get<Sydenor.Backend.Avatar.IAvatarInfoManager>();
            assetInstanceManager = IoC.Get<Sydenor.Backend.AR.Avatar.IAssetInstanceManager>();

            deviceSetManager = IoC.Get<DeviceSetManager>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();

            trainingAnalyticsManager = IoC.Get<Sydenor.Backend.Training.Analytics.ITrainingAnalyticsManager>();
            challengeManager = IoC.Get<IChallengeManager>();
            screen = GetComponent<WorkoutDetailScreenBase>();
            user = userManager.GetUser();
            deviceSetManager.UpdateCrashReports();
        }

        /// <summary>
        /// A device-not-allowed message would otherwise stay visible after the screen closes.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();

            if (deviceNotAllowedFlashMessage != null)
            {
                deviceNotAllowedFlashMessage.Hide();
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and everything after the first
        /// await runs later. The screen receives the nullable targetFtp argument, not the -1
        /// substitute stored in the field.
        /// </summary>
        public async void Set(WorkoutData workout, int categoryId = -1, int? targetFtp = null, TrainingPlanState? trainingPlanState = null)
        {
            this.workout = workout;
            this.categoryId = categoryId;
            this.targetFtp = targetFtp ?? -1;
            this.trainingPlanState = trainingPlanState;

            EstimatedFtp = await userManager.GetEstimatedUserFtp();
            UserFtp = user.Ftp;

            // If the user still has the default FTP, the estimate is saved in its place, and
            // UserFtp and the FTP view are updated through SaveFtp.
            if (UserFtp == DefaultFtp)
            {
                SaveFtp(EstimatedFtp);
            }


            screen.SetWorkout(workout, targetFtp);
            SetRecommendedRoute();

            // Only exactly -1 returns here. Another negative category still loads efforts, but
            // SetSimilarWorkouts then skips it because of its own < 0 check.
            if (categoryId == -1)
            {
                return;
            }

            await SetWorkoutEfforts();

            // The screen may have closed while efforts were loading, so nothing more is written to
            // it.
            if (IsDestroyed)
            {
                return;
            }

            SetSimilarWorkouts();

        }

        /// <summary>
        /// Replaces this screen on the stack with a new detail screen for the given workout. Only
        /// the category is carried over: the target FTP and plan state fall back to their defaults.
        /// </summary>
        public void ChangeWorkout(WorkoutData workout)
        {
            ScreensController.Pop();

            var workoutDetailScreen = UIScreen.CreateScreen<WorkoutDetailScreenBase, WorkoutDetailScreenDesktop, WorkoutDetailScreenMobile, WorkoutDetailScreenDesktop>();
            workoutDetailScreen.Controller.Set(workout, categoryId);

            ScreensController.Push(workoutDetailScreen);
        }

        /// <summary>
        /// A null plan state, meaning no plan, returns false.
        /// </summary>
        public bool FromInactiveTrainingPlan()
        {
            return trainingPlanState == TrainingPlanState.NotRegistered;
        }

        private void ShowRegisteredDevicesKbPage()
        {
            UIUtils.OpenUrl("https://kb.example/registered-devices");
        }

        private void SetSimilarWorkouts()
        {
            if (categoryId < 0)
            {
                return;
            }

            var similarWorkouts = workoutManager.GetCategoryItems(categoryId, out var isFiltered).ToList();
            // The current workout is removed from its own category list so it is not offered as
            // similar to itself.
            similarWorkouts.RemoveAll(w => w.Id == workout.Id);

            screen.SetSimilarWorkouts(similarWorkouts);
        }

        private async Task SetWorkoutEfforts()
        {
            // After this await the controller may have been destroyed, so the result is dropped if
            // it has.
            var workoutEfforts = await workoutManager.GetWorkoutEfforts(workout.Id, user.Username);

            if (IsDestroyed)
            {
                return;
            }

            screen.SetWorkoutEfforts(workoutEfforts);
        }

        private void ShowDefaultRecommendedRoute()
        {
            // Shown with isSelectedRoute false, the same as a workout's own recommendation. Only
            // ChangeRoute passes true.
            var recommendedRoute = WorkoutManager.GetDefaultRecommendedRoute();
            ShowRoute(recommendedRoute, false);
        }

        private void ShowRoute(RouteInfoData route, bool isSelectedRoute)
        {
            RouteInfoViewController.SetRoute(route, userManager.GetUser().UnitSystem, isSelectedRoute);
        }

        /// <summary>
        /// A RecommendedRouteId of 0 means the workout has none, and the default route is used.
        /// Otherwise cached detail is shown at once. If it is not cached, a loading indicator waits
        /// for Handle to receive the matching RouteDetailRefreshedMessage, and cancelling that
        /// indicator closes the whole detail screen.
        /// </summary>
        private void SetRecommendedRoute()
        {
            if (workout.RecommendedRouteId == 0)
            {
                routeId = WorkoutManager.GetDefaultRecommendedRouteId();
                ShowDefaultRecommendedRoute();
                return;
            }

            routeId = workout.RecommendedRouteId;
            routeDetail = routeManager.GetRouteDetail(routeId);
            if (routeDetail != null)
            {
                ShowRoute(routeDetail.RouteInfo, false);
                return;
            }

            ShowProgress(CancelLoadDetail);
            SetProgressLabel(I18n.Workout.Get("loadingWorkout"));
        }

        /// <summary>
        /// A valid value rebuilds the workout as an FTP test for that target and redraws it. An
        /// invalid value resets the target to -1 and shows the error, while the workout last built
        /// stays on screen.
        /// </summary>
        public void SetTargetFtp(int targetFtp)
        {
            if (UserData.MmdFtp.IsValid(targetFtp))
            {
                this.targetFtp = targetFtp;
                workout = WorkoutManager.CreateFtpTest(workout.Id, targetFtp);

                screen.ShowTargetFtpErrorMessage(false);
                screen.SetWorkout(workout, targetFtp);
            }
            else
            {
                this.targetFtp = -1;
                screen.ShowTargetFtpErrorMessage(true);
            }
        }

        /// <summary>
        /// The local screen variable hides the field. The picked route updates routeId and is shown
        /// as a user selection.
        /// </summary>
        public void ChangeRoute()
        {
            var screen = UIScreen.CreateScreen<SelectRouteScreenBase, SelectRouteScreenDesktop, SelectRouteScreenBase, SelectRouteScreenDesktop>();
            screen.RouteSelected = routeInfo =>
            {
                routeId = routeInfo.Id;
                ShowRoute(routeInfo, true);
            };
            ScreensController.Push(screen);
        }

        /// <summary>
        /// With any paired source devices, the paired devices screen opens and startWorkoutAfter
        /// has no effect. Otherwise autoscan opens, and when the flag is set it is told to call
        /// CheckAndShowWorkoutTrainingScreen again once it is done.
        /// </summary>
        private void ShowDevicesScreen(bool startWorkoutAfter)
        {
            var pairedDevices = deviceSetManager.DeviceSet.SourceDevices;

            if (pairedDevices.Any())
            {
                ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp, false));
                return;
            }

            var screen = UIRect.Create<AutoscanScreen>();

            if (startWorkoutAfter)
            {
                var autoscanController = screen.GetController<AutoscanScreenController>();
                autoscanController.StartTrainingAction = async () => await CheckAndShowWorkoutTrainingScreen();
                autoscanController.CallerActionType = AutoscanStartFromType.StartTraining;
            }

            ScreensController.Push(screen);
        }

        /// <summary>
        /// Wired to the loading screen's close button. It cancels the token held by the prepare
        /// step and the training screen.
        /// </summary>
        private void CancelStart()
        {
            startCancellationTokenSource?.Cancel();
        }

        private void CancelLoadDetail()
        {
            screen.Close();
        }

        /// <summary>
        /// Disposes the source and clears both fields, which allows the next start. Every exit path
        /// of a start calls this, except a result callback that arrives after the controller is
        /// destroyed.
        /// </summary>
        private void ReleaseStartCancellationTokenSource()
        {
            log.Info("Releasing token");
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Only the first challenge returned for the workout is offered. The first callback
        /// registers for it without awaiting, and the second runs onCloseAction one frame later.
        /// With no challenge, onCloseAction runs at once.
        /// </summary>
        public void CheckForWorkoutChallenge(Action onCloseAction)
        {
            var challenge = challengeManager.GetWorkoutChallenges(workout.Id).FirstOrDefault();
            if (challenge != null)
            {
                screen.ShowChallengeJoinQuestion(challenge, workout,
                    () =>
                    {
                        challengeManager.Register(challenge.Id).AsyncCall();
                    },
                    () => { StartCoroutine(StartWorkoutInNextFrame(onCloseAction)); });
            }
            else
            {
                onCloseAction();
            }
        }

        private IEnumerator StartWorkoutInNextFrame(Action closeAction)
        {
            // Yielding null waits one frame before the action runs.
            yield return null;
            closeAction();
        }

        /// <summary>
        /// Starts a training session for the current workout, target FTP and route. Each failure
        /// returns the state to where it began: the token is released, the session state is ended,
        /// the loading screen is hidden and, unless the start was cancelled, an error is shown.
        /// </summary>
        public async Task CheckAndShowWorkoutTrainingScreen()
        {
            var startTimestamp = Clock.Now;
            // The readiness flag is captured here only to send it with the analytics request.
            var readyForTraining = deviceSetManager.DeviceSet.ReadyForTraining;

            // Devices that are not ready lead to the device flow, which may call this method again
            // after autoscan.
            if (!deviceSetManager.DeviceSet.ReadyForTraining)
            {
                ShowDevicesScreen(true);
                return;
            }

            // A start is already running, for example from a double tap. The second call returns
            // without touching the loading screen.
            if (startCancellationTokenSource != null)
            {
                log.Warn($"Tries to run workout training again");
                return;
            }

            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;

            var settingsData = new Sydenor.Backend.Utils.Training.TrainingPrepareSettingsData
            {
                WorkoutId = workout.Id,
                TargetFtp = targetFtp,
                RouteId = routeId
            };

            var contentType = Sydenor.UI.Dashboard.Loading.TrainingLoadingScreenHelper.GetContentTypeForTraining(settingsData);

            ShowLoadingScreen(contentType, CancelStart);

            // Moves the loading bar toward 0.8 over 20 on its own, since preparation reports no
            // real progress to this controller.
            SetLoadingScreenProgressValueFake(0.8f, 20);

            // Sent without awaiting, so analytics never delays the start.
            trainingAnalyticsManager.SendActivityStartRequestedAsync(settingsData, readyForTraining).AsyncCall();

            // Paired with EndTrainingSessionState on every failure and cancel path below.
            signalRAppStateProvider.StartTrainingSessionState(settingsData);

            TrainingScreenSettings trainingSettings = null;

            try
            {
                var trainingPrepareController = new Sydenor.Backend.Utils.Training.WorkoutTrainingPrepareController(BuildConfig, userManager, userSubscriptionManager, routeManager, workoutManager, arManager, avatarInfoManager, assetInstanceManager);
                // Every handled exception below leaves trainingSettings null, and the null check
                // after the try block does the cleanup.
                trainingSettings = await trainingPrepareController.CheckAndPrepareTrainingSettings(settingsData, EnterWorkoutProgressHandler, startCancellationToken);
            }
            catch (Backend.Utils.Training.SubscriptionExpiredException)
            {
                screen.ShowLimitedAccessDialog();
                screen.RefreshTopBar();
            }
            catch (Backend.Utils.Training.SubscriptionDeviceNotAllowedException)
            {
                ShowDeviceNotAllowedError();
            }
            catch (Backend.Utils.Training.EnterTrainingOrWatchException enterException)
            {
                WorkoutFlashMessageFactory.CreateError(enterException.LocalizedDescription).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info($"Workout training start canceled or timed out");
            }
            catch (Exception exc)
            {
                log.Error(exc, $"Workout training start failed");
                WorkoutFlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage")).Show();
            }

            if (trainingSettings == null)
            {
                ReleaseStartCancellationTokenSource();

                signalRAppStateProvider.EndTrainingSessionState();
                HideLoadingScreen();
                return;
            }

            WorkoutTrainingScreenBase trainingScreen = null;

            try
            {
                // Any failure from here on goes to the catch below, which also closes a training
                // screen that was already created.
                await trainingSettings.PrepareArRouteFuncAsync();

                var prepareButtonsLoadingTimestamp = Clock.Now;

                // Moves the remaining progress to 1 over 5.
                SetLoadingScreenProgressValueFake(1, 5);

                trainingScreen = UIScreen.CreateScreen<WorkoutTrainingScreenBase, WorkoutTrainingScreenDesktop, WorkoutTrainingScreenMobile, WorkoutTrainingScreenDesktop>();
                // The training screen reports readiness through this callback. Success fades the
                // loading screen out and keeps the session. Cancel or any other result ends the
                // session, hides the loading screen and closes the training screen, with an error
                // message for every result except Cancel.
                trainingScreen.Controller.Initialize(trainingSettings, startCancellationToken, result =>
                {
                    if (IsDestroyed)
                    {
                        return;
                    }

                    ReleaseStartCancellationTokenSource();

                    if (result == TrainingPreparedResult.Success)
                    {
                        SetLoadingScreenProgressValueAnimated(1, 0.5f);
                        HideLoadingScreen(true);
                        return;
                    }

                    if (result == TrainingPreparedResult.Cancel)
                    {
                        log.Info($"Workout training start canceled.");
                    }
                    else
                    {
                        log.Info($"Workout training start timed out");
                    }

                    signalRAppStateProvider.EndTrainingSessionState();
                    HideLoadingScreen();

                    if (trainingScreen != null)
                    {
                        trainingScreen.Controller.Close();
                    }

                    if (result != TrainingPreparedResult.Cancel)
                    {
                        WorkoutFlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage")).Show();
                    }
                });

                // Both start times are handed over so the training screen receives how long
                // loading took.
                trainingScreen.Controller.SetDashboardLoadingTimestamps(startTimestamp, prepareButtonsLoadingTimestamp);

                // While the loading screen is still up, the training screen goes in at index 1 of
                // the screen stack instead of being pushed.
                if (loadingScreen != null)
                {
                    ScreensController.Insert(trainingScreen, 1);
                }
                else
                {
                    ScreensController.Push(trainingScreen);
                }
            }
            catch (Exception exc)
            {
                // Repeats the callback's failure cleanup, because the callback never runs if
                // creating or initializing the screen throws.
                log.Error(exc, $"Training start failed to create and init screen");
                ReleaseStartCancellationTokenSource();

                signalRAppStateProvider.EndTrainingSessionState();
                HideLoadingScreen();

                if (trainingScreen != null)
                {
                    trainingScreen.Controller.Close();
                }

                WorkoutFlashMessageFactory.CreateError(I18n.Dashboard.Get("loadingFailedErrorMessage")).Show();
            }
        }

        /// <summary>
        /// Progress reports from preparation are accepted but not used. The loading bar is driven
        /// by the fake progress calls instead.
        /// </summary>
        private void EnterWorkoutProgressHandler(Sydenor.Backend.Utils.Training.TrainingPrepareProgressState state, float value)
        {
        }

        /// <summary>
        /// UserFtp and the view change at once. The save predicate returns false when the stored
        /// FTP already equals the new value, so an unchanged value makes no edit.
        /// </summary>
        public void SaveFtp(int newValue)
        {
            UserFtp = newValue;
            screen.UpdateFtpView();

            ((Backend.Storage.IDataEditable<UserData>)userManager).SaveIf(u =>
            {
                if (newValue == u.Ftp)
                {
                    return false;
                }

                u.Ftp = newValue;
                return true;
            });
        }

        private void ShowProgress(Action cancelAction)
        {
            screen.ShowLoadingIndicator(null, cancelAction);
        }

        private void HideProgress()
        {
            screen.HideLoadingIndicator();
        }

        private void SetProgressLabel(string label)
        {
            screen.SetLoadingIndicatorMessage(label);
        }


        /// <summary>
        /// Does nothing if a loading screen already exists, so the first caller's content type and
        /// close action are kept.
        /// </summary>
        private void ShowLoadingScreen(Sydenor.UI.Dashboard.Loading.TrainingLoadingScreenContentType contentType, Action closeButtonAction)
        {
            if (loadingScreen != null)
            {
                return;
            }

            loadingScreen = UIScreen.CreateScreen<Sydenor.UI.Dashboard.Loading.TrainingLoadingScreenBase, Sydenor.UI.Dashboard.Loading.TrainingLoadingScreenDesktop, Sydenor.UI.Dashboard.Loading.TrainingLoadingScreenBase, Sydenor.UI.Dashboard.Loading.TrainingLoadingScreenDesktop>();
            loadingScreen.ShownFromWorkouts = true;

            loadingScreen.SetContentType(contentType);
            loadingScreen.CloseButtonClicked = closeButtonAction;
            ScreensController.Push(loadingScreen);
        }

        /// <summary>
        /// An animated hide returns early if a fade is already running. Otherwise it fades to 0
        /// over 1.5 and then closes. The null check inside the fade callback covers a non-animated
        /// hide that cleared the field during the fade.
        /// </summary>
        private void HideLoadingScreen(bool animated = false)
        {
            if (loadingScreen == null)
            {
                return;
            }

            if (animated)
            {
                if (loadingScreen.GetAlphaAnimation() != null)
                {
                    return;
                }

                loadingScreen.SetAlphaAnimated(0, 1.5f, () =>
                {
                    if (loadingScreen != null)
                    {
                        loadingScreen.Close();
                        loadingScreen = null;
                    }
                });
            }
            else
            {
                loadingScreen.Close();
                loadingScreen = null;
            }
        }

        /// <summary>
        /// Safe to call when no loading screen exists, which happens after an immediate hide.
        /// </summary>
        private void SetLoadingScreenProgressValueAnimated(float value, float time)
        {
            if (loadingScreen == null)
            {
                return;
            }

            loadingScreen.SetProgressValueAnimated(value, time);
        }

        private void SetLoadingScreenProgressValueFake(float value, float time)
        {
            if (loadingScreen == null)
            {
                return;
            }

            loadingScreen.SetProgressValueFake(value, time);
        }

        /// <summary>
        /// The field is never cleared in this class, so after the first message later calls return
        /// without showing anything.
        /// </summary>
        private void ShowDeviceNotAllowedError()
        {
            if (deviceNotAllowedFlashMessage != null)
            {
                return;
            }

            var deviceNotAllowedMessage = I18n.Dashboard.Get("subscriptionLimitedAccessDeviceNotAllowedMessage");
            // The help button that opens the registered-devices page is offered only when an
            // external browser can be used.
            if (AppConfig.CanUseExternalBrowser)
            {
                deviceNotAllowedFlashMessage = WorkoutFlashMessageFactory.CreateError(deviceNotAllowedMessage, I18n.General.Get("help"), ShowRegisteredDevicesKbPage);
                if (deviceNotAllowedFlashMessage.Button != null)
                {
                    deviceNotAllowedFlashMessage.Button.GetAnalytics().Init("DeviceNotAllowedFlashMessage_HelpButton", "DeviceNotAllowedFlashMessage_HelpButton");
                }
            }
            else
            {
                deviceNotAllowedFlashMessage = WorkoutFlashMessageFactory.CreateError(deviceNotAllowedMessage);
            }

            deviceNotAllowedFlashMessage.Show();
        }

        /// <summary>
        /// Handles only refreshes for the current route that arrive while no training start is in
        /// progress. A null detail falls back to the default route. For example, if routeId is 12
        /// with no cached detail and a message arrives for 12 with null detail, routeId becomes the
        /// default id and the default route is shown.
        /// </summary>
        public void Handle(RouteDetailRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            if (startCancellationTokenSource != null)
            {
                return;
            }

            if (message == null)
            {
                return;
            }

            if (message.RouteId != routeId)
            {
                return;
            }

            // The loading indicator from SetRecommendedRoute is hidden whether or not the detail
            // arrived.
            HideProgress();

            if (message.RouteDetail == null)
            {
                routeId = WorkoutManager.GetDefaultRecommendedRouteId();
                routeDetail = null;
                ShowDefaultRecommendedRoute();
                return;
            }

            routeDetail = message.RouteDetail;
            ShowRoute(routeDetail.RouteInfo, false);
        }
    }
}
