/*
 * Builds and lays out the shared dashboard screen, which subclasses complete by supplying the
 * tutorial view, the marketing dialog type, the online races view and how the route and event
 * dashboards are shown. Awake attaches a DashboardScreenController, and Initialize then creates
 * the menu, subscription and companion app controls, the route/event switch with its workout
 * button, the user and current values views, the dialog layer and a waiting indicator. User
 * actions are forwarded to the controller, and the controller pushes data back through public
 * setters such as SetUserData, SetSubscription and SetCompanionAppConnectionStatus. Navigation
 * refreshes can be requested with a flag that Update consumes once per frame. LayoutChildren
 * positions everything and reports DashboardLayoutComplete one frame after each layout pass.
 */
using System;
using System.Collections;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.Tutorial;
using Sydenor.UI.Dashboard.User;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Subscription;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ToggleBar;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard
{
    public abstract class DashboardScreenBase : BaseScreen
    {
        /// <summary>
        /// Latches to true on the first Connected state and is never cleared, so the companion icon
        /// stays visible after a later disconnect.
        /// </summary>
        private bool WasCompAppConnected { get; set; }

        private const string MenuButtonIconPath = "Images/Icons/icon-cog";
        private const string CompanionAppButtonIconPath = "Images/Icons/icon-companion";

        private const string TermsOfUseUrl = "https://legal.example/terms-of-use";
        private const string PrivacyPolicyUrl = "https://legal.example/privacy-policy";

        /// <summary>
        /// Created on first need by HandleSubscriptionTg and then reused, so repeated subscription
        /// updates show one message instead of piling up new ones.
        /// </summary>
        private UIFlashMessage tgSubscriptionFlashMessage;

        /// <summary>
        /// Each dialog field holds the dialog while it is open and is reset to null by its close
        /// handler. IsProductNewsViewDisplayed depends on that reset.
        /// </summary>
        protected MarketingDialogBase productNewsDialog;
        protected MarketingDialogBase limitedAccessDialog;
        protected MarketingDialogBase returningUserBonusDialog;

        protected IconMarketingDialog extendedTrialDialog;

        public UIRect Content { get; private set; }
        public UIButton SubscriptionButton { get; private set; }
        public UIToggleBar TrainingTypeToggleBar { get; private set; }
        public UIView WorkoutsEventsRouteSwitchHolder { get; private set; }
        public UIButton WorkoutButton { get; private set; }

        protected DashboardScreenController Controller { get; set; }
        
        protected UserView userView;
        protected CurrentValuesViewBase currentValuesView;

        /// <summary>
        /// Reset to false at the start of every LayoutChildren pass and set true by a coroutine one
        /// frame later.
        /// </summary>
        public bool DashboardLayoutComplete { get; private set; }

        protected UIWaitingIndicatorView startIndicator;

        protected UIButton menuButton;
        
        protected UIImageView companionAppStatusImageView;
        
        protected DialogsView dialogsView;

        /// <summary>
        /// Set by NeedsNavigationUpdate and consumed in Update, so several requests within one
        /// frame lead to a single UpdateNavigation call.
        /// </summary>
        private bool needsNavigationUpdate;

        public Transform CurrentView { get; protected set; }

        public TutorialViewBase Tutorial { get; private set; }

        protected abstract TutorialViewBase CreateTutorialView();

        public override string DisplayName => I18n.General.Get("cyclingLabel").ToUpper();

        public bool IsProgressIndicatorDisplayed => startIndicator.Active;

        public bool IsProductNewsViewDisplayed => productNewsDialog != null;

        public abstract EventsDashboardViewBase GetOnlineRacesDashboardView();

        protected abstract void ConnectChallengesToController(RouteDashboardViewBase routeDashboard);

        /// <summary>
        /// Both progress methods only delegate to the controller, which decides how progress is
        /// presented.
        /// </summary>
        public void StartProgress(UnityAction cancelAction)
        {
            Controller.ShowProgress(cancelAction);
        }

        public void StopProgress()
        {
            Controller.HideProgress();
        }

        public void NeedsNavigationUpdate()
        {
            needsNavigationUpdate = true;
        }

        protected override void Awake()
        {
            base.Awake();
            // The controller is added here rather than in Initialize because Initialize already
            // wires listeners to Controller methods and reads its state.
            Controller = this.AddComponent<DashboardScreenController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            // The menu button has to exist before the companion app icon, which copies its size,
            // and before layout, which places several controls relative to it.
            menuButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(MenuButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
            // Halves the icon's native size, e.g. a 64x64 sprite is drawn at 32x32.
            menuButton.Image.Size = menuButton.Image.NativeSize / 2;
            menuButton.name = "menuButton";

            menuButton.OnClick.AddListener(Controller.ShowMenu);

            SubscriptionButton = ButtonFactory.CreateYellow(transform);
            SubscriptionButton.name = "SubscriptionButton";
            SubscriptionButton.GetAnalytics().Init("Dashboard_SubscriptionButton", "DashboardScreen_SubscriptionButton");
            // Starts hidden and is shown only by HandleSubscriptionRegular when the subscription
            // state calls for it.
            SubscriptionButton.Hidden = true;

            companionAppStatusImageView = UIRect.Create<UIImageView>(transform);
            companionAppStatusImageView.name = "companionAppStatusImageView";
            companionAppStatusImageView.Sprite = Resources.Load<Sprite>(CompanionAppButtonIconPath);
            companionAppStatusImageView.Size = menuButton.Size;
            companionAppStatusImageView.Insets = new Insets(10);
            companionAppStatusImageView.SetCornerRadius(float.MaxValue);
            companionAppStatusImageView.BackgroundColor = Colors.Black;
            companionAppStatusImageView.Color = Colors.Gray;
            // Hidden until SetCompanionAppConnectionStatus reports a state that should be visible.
            companionAppStatusImageView.Hidden = true;

            // The holder groups the workout button and the route/event toggle bar so that they are
            // laid out as one control.
            WorkoutsEventsRouteSwitchHolder = UIRect.Create<UIView>(transform);

            WorkoutButton = ButtonFactory.CreateBlack(WorkoutsEventsRouteSwitchHolder.transform, 
                I18n.Dashboard.Get("workoutButton"), null, ButtonSize.Plain);
            WorkoutButton.name = "WorkoutButton";

            // The colors struct is copied, changed and assigned back; highlighted and selected
            // both stay black, so focusing the button does not change its color.
            var workoutButtonColors = WorkoutButton.ButtonComponent.colors;
            workoutButtonColors.highlightedColor = Colors.Black;
            workoutButtonColors.selectedColor = Colors.Black;
            WorkoutButton.ButtonComponent.colors = workoutButtonColors;

            WorkoutButton.LeftInset = 20;
            WorkoutButton.RightInset = 20;
            WorkoutButton.MinWidth = 100;

            // The preferred width is computed first because the corner radius below depends on the
            // button's height after sizing.
            WorkoutButton.SetPreferredWidth();
            // Uses half the button's height as the radius on the first and last Vector4
            // components, while the toggle bar rounds the middle two, so the joined pair has
            // rounded outer ends.
            WorkoutButton.CornerRadius = new Vector4(WorkoutButton.Height / 2, 0, 0, WorkoutButton.Height / 2);

            WorkoutButton.OnClick.AddListener(Controller.ShowWorkouts);

            // The label order decides the toggle indices that ChangeTrainingType casts to
            // DashboardTrainingType, so route must stay first and event second.
            TrainingTypeToggleBar = ToggleBarFactory.Create(WorkoutsEventsRouteSwitchHolder.transform,
                new[]
                {
                    I18n.Dashboard.Get("trainingTypeRoute"),
                    I18n.Dashboard.Get("trainingTypeEvent")
                });

            TrainingTypeToggleBar.name = "TrainingTypeToggleBar";
            TrainingTypeToggleBar.SelectedIndex = 0;
            TrainingTypeToggleBar.Inset = 40;
            TrainingTypeToggleBar.Width = 200;

            TrainingTypeToggleBar.OnValueChanged.AddListener(ChangeTrainingType);
            
            TrainingTypeToggleBar.CornerRadius = new Vector4(0, TrainingTypeToggleBar.Height / 2, TrainingTypeToggleBar.Height / 2, 0);

            CreateCurrentValuesView();

            userView = UIRect.Create<UserView>(transform);
            userView.Size = new Vector2(368, 96);
            userView.UserViewClicked += Controller.ShowUserSettings;
            userView.GetAnalytics().Init("Dashboard_ShowUserSettings", "DashboardScreen_UserView");

            Content = UIRect.Create<UIRect>(transform, "Content");

            dialogsView = UIRect.Create<DialogsView>(transform);
            dialogsView.AllowsCloseOfOverlay = true;
            dialogsView.RaycastTarget = false;
            dialogsView.NumberOfDialogsChanged = NumberOfDialogsChanged;

            startIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            startIndicator.SetTarget(this);

            // Runs last so that the companion icon is already configured when the controller's
            // current state is applied.
            SetCompanionAppConnectionStatus(Controller.GetCompAppState());
        }

        /// <summary>
        /// Builds the guided tour over the route dashboard. It gives up silently if no
        /// RouteDashboardViewBase exists under Content, and the search includes inactive children.
        /// </summary>
        public void InitTutorial()
        {
            // Switches back to the route tab because every step below points at parts of the route
            // dashboard.
            TrainingTypeToggleBar.SelectedIndex = 0;

            var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewBase>(true);
            if (routeDashboard == null)
            {
                return;
            }

            Tutorial = CreateTutorialView();
            // When the tour finishes, the tutorial is deactivated, navigation refreshed and the
            // controller notified before the view's game object is destroyed.
            Tutorial.Controller.TutorialCompletedAction = () =>
            {
                Tutorial.Active = false;
                UpdateNavigation();
                Controller.TutorialCompleted();
                Destroy(Tutorial.gameObject);
            };

            // Each step target is a lambda, so the view is looked up when the step is shown rather
            // than when the step is added.
            Tutorial.Controller.AddTutorialStep(new TutorialStep(() => userView, 
                I18n.Dashboard.Get("tutorialUserProfileTitle"),
                I18n.Dashboard.Get("tutorialUserProfileDescription"), 
                userView.name));

            Tutorial.Controller.AddTutorialStep(new TutorialStep(() => routeDashboard.RouteDetailView,
                I18n.Dashboard.Get("tutorialRoutesTitle"),
                I18n.Dashboard.Get("tutorialRoutesDescription"),
                nameof(routeDashboard.RouteDetailView)));

            // The challenges step is added only when the platform value differs from its type's
            // default, so the tour has six or seven steps in total.
            if (UIScreenUtil.Platform() != default)
            {
                Tutorial.Controller.AddTutorialStep(new TutorialStep(() => routeDashboard.ChallengesView,
                    I18n.Dashboard.Get("tutorialChallengesTitle"),
                    I18n.Dashboard.Get("tutorialChallengesDescription"),
                    nameof(routeDashboard.ChallengesView)));
            }

            // One of the two steps is chosen: the workouts tile when the dashboard shows it,
            // otherwise instant rides. The upcoming events texts below follow the same flag.
            if (routeDashboard.ShowWorkoutTile)
            {
                Tutorial.Controller.AddTutorialStep(new TutorialStep(() => routeDashboard.WorkoutsView,
                    I18n.Dashboard.Get("tutorialWorkoutsTitle"),
                    I18n.Dashboard.Get("tutorialWorkoutsDescription"),
                    nameof(routeDashboard.ShowWorkoutTile)));
            }
            else
            {
                Tutorial.Controller.AddTutorialStep(new TutorialStep(() => routeDashboard.InstantRidesView,
                    I18n.Dashboard.Get("tutorialInstantRidesTitle"),
                    I18n.Dashboard.Get("tutorialInstantRidesDescription"),
                    nameof(routeDashboard.InstantRidesView)));
            }

            Tutorial.Controller.AddTutorialStep(new TutorialStep(() => routeDashboard.UpcomingEventsView,
                routeDashboard.ShowWorkoutTile
                    ? I18n.Dashboard.Get("tutorialUpcomingEventsPacedRideTitle")
                    : I18n.Dashboard.Get("tutorialUpcomingEventsTitle"),
                routeDashboard.ShowWorkoutTile
                    ? I18n.Dashboard.Get("tutorialUpcomingEventsPacedRideDescription")
                    : I18n.Dashboard.Get("tutorialUpcomingEventsDescription"),
                nameof(routeDashboard.UpcomingEventsView)));

            Tutorial.Controller.AddTutorialStep(new TutorialStep(() => WorkoutsEventsRouteSwitchHolder,
                I18n.Dashboard.Get("tutorialEventsWorkoutsTitle"),
                I18n.Dashboard.Get("tutorialEventsWorkoutsDescription"),
                nameof(WorkoutsEventsRouteSwitchHolder)));

            // A trailing step with no target, appended after all content steps.
            Tutorial.Controller.AddTutorialStep(new TutorialStep(null, string.Empty, string.Empty, string.Empty));

            // Navigation is refreshed on every step change, so highlighted elements are kept in a
            // usable state.
            Tutorial.Controller.TutorialStepAction = (UpdateNavigation);
            // The tour is built inactive; activating it is left to other code.
            Tutorial.Active = false;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Any change in the number of open dialogs triggers an immediate navigation refresh.
        /// Subclasses can override this to react differently.
        /// </summary>
        protected virtual void NumberOfDialogsChanged()
        {
            UpdateNavigation();
        }

        /// <summary>
        /// These dashboard helpers look up the route dashboard among active children only and do
        /// nothing if none is found.
        /// </summary>
        public void UpdateDashboardView()
        {
            var dashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();
            if (dashboard == null)
            {
                return;
            }

            dashboard.UpdateView();
            // The route detail tile is wired again after each update, which ConnectWatchButton can
            // do repeatedly because it clears old listeners first.
            ConnectRouteDetailTile(dashboard);
        }
        
        public void UpdateDashboardOnAppear()
        {
            var dashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();
            if (dashboard == null)
            {
                return;
            }

            dashboard.UpdateOnScreenAppear();
        }

        public void RefreshDashboardView()
        {
            var dashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();
            if (dashboard == null)
            {
                return;
            }

            dashboard.RefreshView();
        }

        public void ResetChallenges()
        {
            var dashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();
            if (dashboard == null)
            {
                return;
            }

            dashboard.RefreshChallengeView();
            // Reconnects challenges to the controller after the challenge view is refreshed, so
            // that the new challenge views get their handlers.
            ConnectChallengesToController(dashboard);
        }
        
        /// <summary>
        /// Example: Unknown gives a hidden gray icon, and Connected gives a visible green one that
        /// sets the latch. A later Disconnected then shows a red icon, because the latch keeps it
        /// visible; before any connection, Disconnected stays hidden. Any other state keeps gray
        /// and is visible only after a past connection.
        /// </summary>
        public void SetCompanionAppConnectionStatus(CompAppState connectionStatus)
        {
            if (connectionStatus == CompAppState.Connected)
            {
                WasCompAppConnected = true;
            }
            var hide = !WasCompAppConnected;
            Color color = Colors.Gray;
            switch (connectionStatus)
            {
                case CompAppState.Connected:
                    color = Colors.Green;
                    break;
                case CompAppState.Disconnected:
                    color = Colors.Red;
                    break;
                case CompAppState.Unknown:
                    hide = true;
                    break;
            }

            companionAppStatusImageView.Hidden = hide;
            companionAppStatusImageView.Color = color;
        }

        /// <summary>
        /// Replaces any existing current values view, so calling this again does not leave two
        /// views on screen. It then requests a layout for the new one.
        /// </summary>
        public void CreateCurrentValuesView()
        {
            if (currentValuesView != null)
            {
                Destroy(currentValuesView.gameObject);
            }

            currentValuesView = UIRect.Create<CurrentValuesView>(transform);
            currentValuesView.ConnectTrainerAction = Controller.ShowDevicesScreen;

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Wires the start button and route detail tile of a freshly created route dashboard.
        /// Subclasses may override this to add wiring.
        /// </summary>
        protected virtual void ConnectRouteDashboardController(RouteDashboardViewBase routeDashboard)
        {
            var startButton = routeDashboard.StartButton;
            startButton.OnClick.AddListener(() =>
            {
                // Disabling the button for the duration of the call blocks a second start from a
                // repeated click.
                startButton.Interactable = false;
                try
                {
                    Controller.StartTraining();
                }
                finally
                {
                    // StartTraining may lead to the button being destroyed, so the re-enable step
                    // is skipped in that case.
                    if (!startButton.IsDestroyed())
                    {
                        startButton.Interactable = true;
                    }
                }
            });


            routeDashboard.UpdateView();
            ConnectRouteDetailTile(routeDashboard);
        }

        private void ConnectRouteDetailTile(RouteDashboardViewBase routeDashboard)
        {
            routeDashboard.RouteDetailView.DialogsView = dialogsView;
            routeDashboard.RouteDetailView.ChangeRouteButtonAction = Controller.ShowChangeRoute;
      
            ConnectWatchButton(routeDashboard);
        }

        private void ConnectWatchButton(RouteDashboardViewBase routeDashboard)
        {
            if (routeDashboard.RouteDetailView == null)
            {
                return;
            }

            // Clearing first matters because this runs on every UpdateDashboardView; without it
            // each update would add one more watch handler.
            routeDashboard.RouteDetailView.WatchButtonClicked.RemoveAllListeners();
            routeDashboard.RouteDetailView.WatchButtonClicked.AddListener(async (int routeId) =>
            {
                // The tile stays non-interactive until the awaited watch call finishes, and the
                // finally block restores it even if the call throws.
                routeDashboard.RouteDetailView.SetInteractable(false);
                try
                {
                    await Controller.StartWatching(null);
                }
                finally
                {
                    routeDashboard.RouteDetailView.SetInteractable(true);
                }
            });
        }

        /// <summary>
        /// Base versions are empty; subclasses supply the actual switching between the dashboards.
        /// </summary>
        public virtual void ShowRouteDashboard(bool immediate = false)
        {
            
        }

        public virtual void ShowEventDashboard()
        {
           
        }

        /// <summary>
        /// A null view model shows nothing. Otherwise a dialog from the subclass factory is shown,
        /// filled with the data and given three button handlers.
        /// </summary>
        public virtual void ShowProductNewsDialog(ProductNewsDialogViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            productNewsDialog = CreateMarketingDialog();
            ShowDialog(productNewsDialog);
            productNewsDialog.SetData(viewModel);
            productNewsDialog.PrimaryButton = ProductNewsDialogOnPrimaryButtonClick;
            productNewsDialog.SecondaryButton = ProductNewsDialogOnSecondaryButtonClick;
            productNewsDialog.CloseButton = ProductNewsDialogOnClosed;
        }

        public virtual void ShowReturningUserBonusDialog(string userName)
        {
            // Unlike the product news dialog, this one registers only a primary and a close
            // handler.
            var viewModel = BasicMarketingDialogViewModel.CreateReturningUserBonusDialog(userName);
            
            returningUserBonusDialog = CreateMarketingDialog();
            ShowDialog(returningUserBonusDialog);
            returningUserBonusDialog.SetData(viewModel);
            returningUserBonusDialog.PrimaryButton = ReturningUserBonusDialogOnPrimaryButtonClick;
            returningUserBonusDialog.CloseButton = ReturningUserBonusDialogOnClosed;
        }

        public virtual void ShowLimitedAccessDialog()
        {
            var viewModel = BasicMarketingDialogViewModel.CreateLimitedAccessDialog();
            
            limitedAccessDialog = CreateMarketingDialog();
            ShowDialog(limitedAccessDialog);
            limitedAccessDialog.SetData(viewModel);
            limitedAccessDialog.PrimaryButton = LimitedAccessDialogOnPrimaryButtonClick;
            limitedAccessDialog.CloseButton = LimitedAccessDialogOnClosed;
        }

        public virtual void ShowExtendedTrialDialog(ExtendTrialApiGatewayOperationResult result)
        {
            var viewModel = BasicMarketingDialogViewModel.CreateExtendedTrialDialog(result);
            
            // This dialog is created as an IconMarketingDialog directly instead of through
            // CreateMarketingDialog. Success is assigned before SetData fills in the view model.
            extendedTrialDialog = UIRect.Create<IconMarketingDialog>();
            ShowDialog(extendedTrialDialog);
            extendedTrialDialog.Success = result.Success;
            extendedTrialDialog.SetData(viewModel);
            extendedTrialDialog.PrimaryButton = ExtendedTrialDialogOnPrimaryButtonClick;
            extendedTrialDialog.CloseButton = ExtendedTrialDialogOnClosed;
        }

        protected abstract MarketingDialogBase CreateMarketingDialog();

        /// <summary>
        /// The primary action notifies the controller and then runs the normal close path, so the
        /// dialog is hidden and its field cleared.
        /// </summary>
        private void ProductNewsDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            Controller.ProductNewsDialogOnPrimaryButtonClick(dialog);
            ProductNewsDialogOnClosed(dialog);
        }

        /// <summary>
        /// The secondary action only notifies the controller and leaves the dialog open.
        /// </summary>
        private void ProductNewsDialogOnSecondaryButtonClick(MarketingDialogBase dialog)
        {
            Controller.ProductNewsDialogOnSecondaryButtonClick(dialog);
        }

        /// <summary>
        /// Notifies the controller, hides the dialog and clears the field, which makes
        /// IsProductNewsViewDisplayed false again.
        /// </summary>
        protected virtual void ProductNewsDialogOnClosed(MarketingDialogBase dialog)
        {
            Controller.ProductNewsDialogOnClosed(dialog);
            HideDialog(dialog);
            productNewsDialog = null;
        }

        private void LimitedAccessDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            Controller.LimitedAccessDialogOnPrimaryButtonClick(dialog);
            LimitedAccessDialogOnClosed(dialog);
        }

        /// <summary>
        /// Closing this dialog does not notify the controller; only its primary button does.
        /// </summary>
        protected virtual void LimitedAccessDialogOnClosed(MarketingDialogBase dialog)
        {
            HideDialog(dialog);
            limitedAccessDialog = null;
        }
        
        /// <summary>
        /// The primary button has no action of its own here and only closes the dialog.
        /// </summary>
        private void ExtendedTrialDialogOnPrimaryButtonClick(IconMarketingDialog dialog)
        {
            ExtendedTrialDialogOnClosed(dialog);
        }

        protected virtual void ExtendedTrialDialogOnClosed(IconMarketingDialog dialog)
        {
            HideDialog(dialog);
            extendedTrialDialog = null;
        }

        private void ReturningUserBonusDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            // The second argument is an error callback that shows a bottom flash message for 6
            // seconds. The dialog closes right away instead of waiting for the outcome.
            Controller.ReturningUserBonusDialogOnPrimaryButtonClick(null, () =>
            {
                FlashMessageFactory.CreateError(I18n.Workout.Get("anErrorHasOccured"),
                        FlashMessageLocation.Bottom, 6)
                    .Show();
            });
            
            ReturningUserBonusDialogOnClosed(dialog);
        }

        protected void ReturningUserBonusDialogOnClosed(MarketingDialogBase dialog)
        {
            HideDialog(dialog);
            returningUserBonusDialog = null;
        }

        /// <summary>
        /// Maps the toggle index to DashboardTrainingType: 0 shows the route dashboard and 1 the
        /// event dashboard; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private void ChangeTrainingType(int trainingType)
        {
            switch ((DashboardTrainingType)trainingType)
            {
                case DashboardTrainingType.Route:
                    ShowRouteDashboard();
                    break;
                case DashboardTrainingType.OnlineRace:
                    ShowEventDashboard();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(trainingType), trainingType, null);
            }
        }

        public void SetUserData(UserData userData, int coins)
        {
            userView.SetUserData(userData.Username, userData.AvatarUrl, coins);
        }

        /// <summary>
        /// A null level hides the career info; otherwise the badge URL, level and level color are
        /// passed on to the user view.
        /// </summary>
        public void SetCareerData(CareerMainLevelData careerMainLevelData, int currentCareerLevel)
        {
            if (careerMainLevelData == null)
            {
                userView.HideCareerInfo(hide: true);
                return;
            }

            userView.SetCareerData(careerMainLevelData.BadgeData.Url, currentCareerLevel, careerMainLevelData.GetColor());
        }

        public void LayoutUserViewChildrenIfNeeded()
        {
            userView.LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// Does nothing unless AppConfig.CheckSubscription is set. Otherwise it picks a handler
        /// based on the build configuration and then requests a relayout.
        /// </summary>
        public void SetSubscription(UserSubscription subscription, TgSubscriptionStatusData tgSubscription)
        {
            if (!AppConfig.CheckSubscription)
            {
                return;
            }

            if (Controller.BuildConfig.IsLorvavoApp)
            {
                HandleSubscriptionTg(subscription, tgSubscription);
            }
            else
            {
                HandleSubscriptionRegular(subscription);
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Example: a trial with no pending subscription shows the button with trial text; an
        /// expired one shows it with upgrade text; a pending subscription or an active paid one
        /// hides it.
        /// </summary>
        private void HandleSubscriptionRegular(UserSubscription subscription)
        {
            // Old listeners are cleared on every call, so repeated subscription updates never
            // leave more than one click handler.
            SubscriptionButton.OnClick.RemoveAllListeners();

            if (subscription.IsTrialMode || subscription.IsExpired)
            {
                if (!subscription.HasPendingSubscription)
                {
                    SubscriptionButton.Active = true;
                    SubscriptionButton.OnClick.AddListener(Controller.ShowSubscriptionByPlatform);
                    SubscriptionButton.Text = I18n.Dashboard.Get(subscription.IsTrialMode
                        ? "subscriptionButtonTrialText"
                        : "subscriptionButtonUpgradeText");
                    SubscriptionButton.SetPreferredWidth();
                    NeedsLayoutChildren = true;
                }
                else
                {
                    SubscriptionButton.Hidden = true;
                }
            }
            else
            {
                SubscriptionButton.Hidden = true;
            }

            SubscriptionButton.NeedsLayoutChildren = true;
            // Content exists only after Initialize; before that the navigation refresh is skipped.
            // When it runs, it is deferred to the next Update through the flag.
            if (Content != null)
            {
                NeedsNavigationUpdate();
            }
        }

        private void HandleSubscriptionTg(UserSubscription subscription, TgSubscriptionStatusData tgSubscription)
        { 
            // The limited access message appears only when both the flag on tgSubscription and the
            // regular subscription are invalid. In this path the subscription button is always
            // hidden.
            if (!tgSubscription.SubscriptionActive && !subscription.IsValid)
            {
                if (tgSubscriptionFlashMessage == null)
                {
                    tgSubscriptionFlashMessage = FlashMessageFactory.CreateError(
                        tgSubscription.TgLoginStatus.GetLimitedAccessMessage(), FlashMessageLocation.Bottom,
                        0);
                }

                tgSubscriptionFlashMessage.Show();
            }

            SubscriptionButton.Hidden = true;
            if (Content != null)
            {
                // Unlike the regular path, navigation is refreshed immediately here instead of
                // being deferred to Update.
                UpdateNavigation();
            }
        }

        public void ShowSubscriptionDialog(string localizedPrice)
        {
            dialogsView.AllowsCloseOfOverlay = true;
            var dialog = dialogsView.ShowDialog<SubscriptionDialog>();
            // With a non-empty localized price the button text includes it; otherwise a price-free
            // text is used.
            dialog.SetSubscribeButtonText(!string.IsNullOrEmpty(localizedPrice)
                ? I18n.Dashboard.Get("subscribeForPriceDialogText", localizedPrice)
                : I18n.Dashboard.Get("subscribeDialogText"));
            dialog.MainButtonClickAction = () =>
            {
                // The purchase is started without being awaited, and the dialog closes at once,
                // whatever the result.
                Controller.PurchaseSubscription().AsyncCall();
                dialog.Hide();
            };

            // On iOS and Android the legal links open in a browser; on tvOS the URLs are shown in
            // a 6-second info flash message instead. Other platforms get no action for them.
            if (Controller.BuildConfig.IsIOs || Controller.BuildConfig.IsAndroid)
            {
                dialog.TermsOfUseAction = () =>
                {
                    UIUtils.OpenUrl(TermsOfUseUrl);
                };
                dialog.PrivacyPolicyAction = () =>
                {
                    UIUtils.OpenUrl(PrivacyPolicyUrl);
                };
            }
            else if (AppConfig.TvOsOrEditorTvOs)
            {
                dialog.TermsOfUseAction = () =>
                {
                    FlashMessageFactory.Create(
                        I18n.Dashboard.Get("subscriptionTermOfUseText", TermsOfUseUrl),
                        FlashMessageType.Info,
                        FlashMessageLocation.Bottom, 6f).Show();
                };
                dialog.PrivacyPolicyAction = () =>
                {
                    FlashMessageFactory.Create(
                        I18n.Dashboard.Get("subscriptionPrivacyPolicyText", PrivacyPolicyUrl),
                        FlashMessageType.Info,
                        FlashMessageLocation.Bottom, 6f).Show();
                };
            }
        }

        /// <summary>
        /// Reuses the dialog if it is already open instead of stacking a second one. Either way the
        /// dialog is made modal and the overlay can no longer be closed.
        /// </summary>
        public RacePasswordDialog ShowRacePasswordDialog()
        {
            RacePasswordDialog dialog;
            if (dialogsView.IsDialogDisplayed<RacePasswordDialog>())
            {
                dialog = dialogsView.GetDialog<RacePasswordDialog>();
            }
            else
            {
                dialog = dialogsView.ShowDialog<RacePasswordDialog>();
            }

            dialog.Modal = true;
            dialogsView.AllowsCloseOfOverlay = false;

            return dialog;
        }

        /// <summary>
        /// Handles navigation requests made through NeedsNavigationUpdate after the base update has
        /// run, then clears the flag.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (needsNavigationUpdate)
            {
                UpdateNavigation();
                needsNavigationUpdate = false;
            }
        }

        protected override void LayoutChildren()
        {
            // Cleared first so that readers see the layout as incomplete until the coroutine
            // started at the end of this pass has waited a frame.
            DashboardLayoutComplete = false;
            
            base.LayoutChildren();

            // The scale is applied before laying out the menu button, because later positions
            // depend on its size and left edge.
            menuButton.SetScale(Controller.GetUIScale());

            menuButton.Layout(1, 0, 1, 0, 0, 10, 10);
            
            TrainingTypeToggleBar.SetPreferredWidth();
            // The width counts the workout button only when it is visible and subtracts 2 for the
            // overlap. Example: a toggle of 200 and a workout button of 100 give 298.
            WorkoutsEventsRouteSwitchHolder.Width = TrainingTypeToggleBar.Width + 
                                                    (WorkoutButton.Hidden ? 0 : WorkoutButton.Width - 2);
            WorkoutsEventsRouteSwitchHolder.Height = TrainingTypeToggleBar.Height;
            WorkoutsEventsRouteSwitchHolder.Right = Width - 11;
            WorkoutsEventsRouteSwitchHolder.Bottom = Height - 35;
            // Continuing the example: the toggle's right edge sits at 298, so its left edge is at
            // 98. The workout button's right edge is placed at 100, which puts its left edge at 0
            // and overlaps the toggle by 2.
            TrainingTypeToggleBar.Right = WorkoutsEventsRouteSwitchHolder.Width;
            TrainingTypeToggleBar.CenterY = WorkoutsEventsRouteSwitchHolder.Height / 2;
            WorkoutButton.CenterY = TrainingTypeToggleBar.CenterY;
            WorkoutButton.Right = TrainingTypeToggleBar.Left + 2;

            // The last argument depends on the menu button's left edge, which is why the menu
            // button is laid out first. Example: width 1920 and menu left 1850 give 80.
            SubscriptionButton.Layout(1, 0, 1, 0, 0, 10, Width - menuButton.Left + 10);

            companionAppStatusImageView.CenterY = menuButton.CenterY;
            // The companion icon sits 10 units left of the subscription button, or left of the
            // menu button when the subscription button is hidden.
            companionAppStatusImageView.Right = (SubscriptionButton.Hidden ? menuButton.Left : SubscriptionButton.Left) - 10;

            userView.Layout(0.5f, 0, 0.5f, 0, 0, 10);

            currentValuesView.Layout(0, 0, 0, 0, 10, 10);

            dialogsView.Size = Size;

            // Starts a coroutine that waits one frame before raising DashboardLayoutComplete.
            StartCoroutine(SetDashboardLayoutCompleteInNextFrame());

            // The tutorial overlay, if present, is stretched over the whole screen and centered.
            if (Tutorial != null)
            {
                Tutorial.Size = Size;
                Tutorial.Center = Size / 2;
            }
        }

        /// <summary>
        /// Escape is ignored when the screen is not on top or a tutorial exists. While dialogs are
        /// open, only a race password dialog gets the escape. Otherwise it cancels a running start
        /// if the indicator is visible, or else opens the menu.
        /// </summary>
        public override void OnEscape()
        {
            if (!IsOnTop)
            {
                return;
            }

            if (Tutorial != null)
            {
                return;
            }

            if (dialogsView.IsAnyDialogDisplayed)
            {
                var raceDialog = dialogsView.GetDialog<RacePasswordDialog>();
                if (raceDialog != null)
                {
                    // Password dialog is modal and can only be closed by escaping
                    raceDialog.OnEscape();
                }
                return;
            }

            if (!startIndicator.Hidden)
            {
                Controller.CancelStart();
            }
            else
            {
                Controller.ShowMenu();
            }
        }

        public void SetProgressLabel(string progressLabel, float value = 0f)
        {
            startIndicator.SetLabel(progressLabel, value);
        }

        /// <summary>
        /// The cancel button is selected so that non-pointer input can cancel at once, and the
        /// indicator is moved to the last sibling so it draws above the other children.
        /// </summary>
        public virtual void ShowWaitingIndicator(UnityAction cancelAction)
        {
            startIndicator.Show(cancelAction);
            startIndicator.cancelButton.ButtonComponent.Select();
            startIndicator.SetAsLastSibling();
        }

        public virtual void HideWaitingIndicator()
        {
            startIndicator.Hide();
        }

        /// <summary>
        /// Empty in the base class; subclasses supply the navigation refresh that the tutorial,
        /// dialogs and subscription handlers call.
        /// </summary>
        public virtual void UpdateNavigation()
        {
           
        }

        public void ShowChallengeJoinQuestion(ChallengeItem challenge, RouteInfoData route, float routeProgress, UnitSystem unitSystem, Action mainAction, Action closeAction)
        {
            // Passes the string that Unity Remote Config holds under the AB_GROUP_ID key, together
            // with the challenge data and both callbacks.
            dialogsView.ShowDialog<ChallengeJoinQuestionDialog>().Set(challenge, route, routeProgress, unitSystem, mainAction, closeAction, Unity.Services.RemoteConfig.RemoteConfigService.Instance.appConfig.GetString("AB_GROUP_ID", ""));
        }

        /// <summary>
        /// Yielding null waits exactly one frame before the flag is set, so it becomes true only
        /// after the frame that did the layout.
        /// </summary>
        private IEnumerator SetDashboardLayoutCompleteInNextFrame()
        {
            yield return null;
            DashboardLayoutComplete = true;
        }
    }
}
