/*
 * Builds and runs the heads-up overlay of a route training ride: stats, rider search, altitude
 * charts, drafting and magnet widgets, countdowns, and the many ride dialogs. Initialize creates
 * the child views and hands each view's controller to the TrainingScreenController, which then
 * calls back into the public Show/Hide/Set methods. Each Update copies user settings into layout
 * flags, refreshes dialog-state flags and pause-button interactivity, and throttles the
 * rider-search refresh. LayoutChildren then positions everything, with the top-center widgets
 * stacked downward from the training time view. Most dialog buttons route back to controller calls
 * such as ResumeTraining, FinishTraining, StartCoolDown or Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.Dialog.Results;
using Sydenor.UI.Training.Dialog.RideNext;
using Sydenor.UI.Training.Drafting;
using Sydenor.UI.Training.Instructions;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.MultiLap;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Workout.Career;
using static Sydenor.Utils.Units;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public abstract class TrainingScreenBase : BaseRouteTrainingScreen
    {
        #region Fields

        private const string PauseButtonIconPath = "Images/Icons/icon-pause";
        private const string StopButtonIconPath = "Images/Icons/icon-stop";
        private const string CloseButtonIconPath = "Images/Icons/close";

        protected IAnalyticEventManager analyticEventManager;

        /// <summary>
        /// Once the remaining time drops below this many seconds, ShowCountDown switches from the
        /// get-ready text to whole-second digits.
        /// </summary>
        private const float NumericCountDownDuration = 4f;
        /// <summary>
        /// Scale offset reached by the "Go" text over StartCountDownTextEffectDuration; a negative
        /// value shrinks it from 1.0 to 0.9.
        /// </summary>
        private const float StartCountDownTextEffectSizeChange = -0.1f;
        private const float StartCountDownTextEffectDuration = 1f;
        /// <summary>
        /// Extra scale a digit has at the start of its second, shrinking linearly to none as the
        /// second runs out.
        /// </summary>
        private const float CountDownTextEffectSizeChange = 0.5f;
        /// <summary>
        /// Extra scale the get-ready text starts with; it eases to none by the time the numeric
        /// countdown begins.
        /// </summary>
        private const float CountDownGetReadyTextEffectSizeChange = 0.1f;
        private const int CountDownTextsFontSize = 200;
        private const int CountDownFontSize = 300;

        /// <summary>
        /// Minimum number of seconds between two rider-search list refreshes in UpdateFindRider.
        /// </summary>
        private const double UpdateFindRiderListInterval = 0.5;

        /// <summary>
        /// Vertical gap between the bottom of the training time view and the first top-center
        /// widget under it.
        /// </summary>
        protected const float TopCenterWidgetsTopInset = 17f;
        /// <summary>
        /// Common gap between stacked widgets and screen edges. It also serves as the delay in
        /// seconds before the lap view and the leader-disconnected dialog hide themselves.
        /// </summary>
        private const float TopCenterWidgetsMiddleInset = 10f;

        /// <summary>
        /// Clock time of the last rider-list refresh. Starting at zero makes the first check after
        /// the view opens pass at once.
        /// </summary>
        private TimeSpan findRiderLastUpdateTimestamp = TimeSpan.Zero;

        private bool showDetailAltitudeChart;
        private bool showNearbyRidersList;
        /// <summary>
        /// Localized get-ready text, read once in Initialize so ShowCountDown need not look it up
        /// every frame.
        /// </summary>
        private string getReadyText;

        private SplitResultsView splitResultsView;
        protected CurrentValuesViewBase currentValuesView;
        protected UIButton pauseButton;

        private WarmUpDialog warmUpDialog;
        private CoolDownDialog coolDownDialog;
        private EventStartCountdownDialog eventStartCountdownDialog;

        private UILabel countDownLabel;
        private LapCreatedView lapCreatedView;

        /// <summary>
        /// Ride Next dialog can be closed by Esc button or on coming back from Focus.
        /// If user wants to return back to routes or activities list, we need to track his route selection to notify
        /// code that updates those lists. OnRideNextVariantShow callback is added to track any dialog show.
        /// </summary>
        public Action OnRideNextVariantShow;

        #endregion


        #region Methods

        protected abstract NearbyRidersViewBase CreateNearbyRidersView();
        protected abstract StatisticsViewBase CreateStatisticsView();
        protected abstract RidersViewBase CreateRidersView();
        protected abstract MagnetViewBase CreateMagnetView();
        protected abstract InstructionsViewBase CreateInstructionslView();

        #endregion


        #region Properties

        /// <summary>
        /// Each of these views is created in Initialize or in a Show method and placed by
        /// LayoutChildren.
        /// </summary>
        public DraftingIndicatorView DraftingIndicatorView { get; private set; }
        public TrainingAltitudeChartView AltitudeChart { get; private set; }
        public DetailAltitudeChartView DetailAltitudeChart { get; private set; }
        public NearbyRidersViewBase NearbyRidersView { get; private set; }
        public MagnetViewBase MagnetView { get; private set; }

        public TrainingTimeView TrainingTimeView { get; private set; }
        
        public InstructionsViewBase InstructionsView { get; private set; }
        public LiveSegmentProgressView LiveSegmentProgressView { get; private set; }

        /// <summary>
        /// Update writes this every frame from the remote user setting. The equality guard makes
        /// only a real change flag a relayout.
        /// </summary>
        protected bool ShowDetailAltitudeChart
        {
            get => showDetailAltitudeChart;
            set
            {
                if (showDetailAltitudeChart == value)
                {
                    return;
                }

                showDetailAltitudeChart = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Kept in step with the remote nearby-riders setting by Update. As with the altitude flag,
        /// only a change flags a relayout.
        /// </summary>
        protected bool ShowNearbyRidersList
        {
            get => showNearbyRidersList;
            set
            {
                if (showNearbyRidersList == value)
                {
                    return;
                }

                showNearbyRidersList = value;
                NeedsLayoutChildren = true;
            }
        }

        public StatisticsViewBase StatisticsView { get; private set; }
        public RidersViewBase FindRiderView { get; private set; }

        /// <summary>
        /// The base controller cast to its training type. CreateController below supplies that
        /// type, so the cast succeeds for this screen.
        /// </summary>
        public TrainingScreenController Controller => controller as TrainingScreenController;

        /// <summary>
        /// These flags are refreshed each frame in Update from what the dialog container shows, for
        /// callers that poll them.
        /// </summary>
        public bool EndRideConfirmationDialogDisplayed { get; private set; }
        public bool TrainingPausedDialogDisplayed { get; private set; }

        public override float ScreenScale => UserSettingsLocal.UIScale;

        /// <summary>
        /// Career points are hidden while the rider-search panel is open.
        /// </summary>
        private bool ShouldShowCareerPoints => !IsFindRiderViewVisible;

        private bool IsFindRiderViewVisible => FindRiderView != null && FindRiderView.Active;

        /// <summary>
        /// Creates the child views and links them to the controller. StatisticsView,
        /// DraftingIndicatorView and MagnetView go to the front of the sibling list, so later views
        /// draw over them. dialogsView is moved to the end so dialogs cover every view made before
        /// it. The countdown label is created afterwards and ends up above the dialogs.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            analyticEventManager = IoC.Get<IAnalyticEventManager>();

            // Statistics start hidden and are shown only through ToggleStatistics.
            StatisticsView = CreateStatisticsView();
            Controller.StatisticsController = StatisticsView.Controller;
            StatisticsView.Active = false;
            StatisticsView.SetAsFirstSibling();

            // The pause button has no icon here; UpdatePauseButton sets it once race or tutorial
            // mode is known.
            pauseButton = ButtonFactory.CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            pauseButton.name = "pauseButton";
            pauseButton.OnClick.AddListener(PauseButtonClicked);

            DetailAltitudeChart = UIRect.Create<DetailAltitudeChartView>(transform);
            Controller.DetailAltitudeChartController = DetailAltitudeChart.Controller as DetailAltitudeChartController;

            TrainingTimeView = UIRect.Create<TrainingTimeView>(transform);

            DraftingIndicatorView = UIRect.Create<DraftingIndicatorView>(transform, nameof(DraftingIndicatorView));
            // The drafting indicator changes how far the widgets below it sit, so any change in
            // its visibility flags a relayout.
            DraftingIndicatorView.VisibilityChangedAction = () => NeedsLayoutChildren = true;
            DraftingIndicatorView.Hide(false);
            DraftingIndicatorView.SetAsFirstSibling();

            MagnetView = CreateMagnetView();
            MagnetView.Active = false;
            MagnetView.SetAsFirstSibling();

            NearbyRidersView = CreateNearbyRidersView();
            Controller.NearbyRidersController = NearbyRidersView.Controller;
            // Nearby riders and the rider-search list both take their rank from the same
            // controller function, so both show the same ranking.
            Controller.NearbyRidersController.GetOnlineRaceRiderRankFunc = Controller.GetRiderRank;

            AltitudeChart = UIRect.Create<TrainingAltitudeChartView>(transform);
            Controller.AltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;

            // The search field's text goes to Controller.SearchRiders on each change. A click on a
            // rider goes to SkipToRider.
            FindRiderView = CreateRidersView();
            FindRiderView.SearchInputField.OnValueChanged.AddListener(Controller.SearchRiders);
            FindRiderView.Active = false;
            FindRiderView.RidersListView.RiderClickedAction = Controller.SkipToRider;
            FindRiderView.RidersListView.GetRiderRankFunc = Controller.GetRiderRank;

            currentValuesView = UIRect.Create<CurrentValuesView>(transform);
            Controller.CurrentValuesViewController = currentValuesView.Controller;
            currentValuesView.ConnectTrainerAction = Controller.ShowDeviceScreen;

            dialogsView.SetAsLastSibling();

            countDownLabel = LabelFactory.Create(transform, null, CountDownTextsFontSize);
            countDownLabel.Font = Fonts.WorkSansBold;
            countDownLabel.name = nameof(countDownLabel);
            countDownLabel.Color = Color.white;
            countDownLabel.Active = false;

            getReadyText = I18n.Training.Get("trainingCountdownGetReadyLabel");

            // Applied now so the career points view matches the hidden rider search from the first
            // frame.
            careerPointsView.Active = ShouldShowCareerPoints;
        }

        /// <summary>
        /// Only one instructions view is allowed. A second call throws rather than replacing the
        /// view already shown.
        /// </summary>
        public void InitInstructionsView()
        {
            if (InstructionsView != null)
            {
                throw new Exception("InstructionsView already created, only one allowed on the screen");
            }

            InstructionsView = CreateInstructionslView();
        }

        /// <summary>
        /// Flags a relayout on every Update. Subclasses override it to toggle their own views
        /// before layout runs.
        /// </summary>
        protected virtual void UpdateViewsVisibility()
        {
            NeedsLayoutChildren = true;
        }

        protected override BaseTrainingScreenController CreateController()
        {
            return AddComponent<TrainingScreenController>();
        }

        protected override BaseTrainingCareerPointsView CreateCareerPointsView()
        {
            return UIRect.Create<RouteTrainingCareerPointsView>(transform);
        }

        protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView()
        {
            return UIRect.Create<LevelUpRenderedTextureModelAnimatorView>(transform);
        }

        /// <summary>
        /// Coroutine that shows the "Go" text and shrinks it from scale 1.0 to 0.9 over one second,
        /// one step per frame. The label is checked for destruction before each step and before
        /// hiding it, because the screen can be torn down while the coroutine is still running.
        /// </summary>
        private IEnumerator ShowStartText()
        {
            countDownLabel.Text = I18n.Training.Get("trainingCountdownGoLabel");
            countDownLabel.FontSize = CountDownTextsFontSize;

            FloatAnimation floatAnim = new FloatAnimation(0, StartCountDownTextEffectSizeChange, StartCountDownTextEffectDuration);
            while (!floatAnim.IsFinished)
            {
                if (countDownLabel.IsDestroyed())
                {
                    yield break;
                }

                LayoutCountDown((float)floatAnim.GetValue());
                yield return null;
            }

            if (countDownLabel.IsDestroyed())
            {
                yield break;
            }

            countDownLabel.Active = false;
        }

        /// <summary>
        /// The ratio is an offset from full size: 0.15 gives localScale 1.15. The label is anchored
        /// and pivoted on the screen center, so it grows and shrinks in place.
        /// </summary>
        private void LayoutCountDown(float ratio)
        {
            countDownLabel.gameObject.transform.localScale = Vector3.one * (1f + ratio);
            countDownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        /// <summary>
        /// Called repeatedly with the seconds left and the total countdown length. Above
        /// NumericCountDownDuration the get-ready text shrinks from 1.1 toward 1.0. Below it, each
        /// digit starts enlarged and shrinks as its second passes. On reaching zero or less, the
        /// "Go" coroutine starts.
        /// </summary>
        public void ShowCountDown(float timeToStart, float totalTime)
        {
            countDownLabel.Active = true;
            if (NumericCountDownDuration <= timeToStart)
            {
                countDownLabel.Text = getReadyText;

                //animation from CountDownGetReadyTextEffectSizeChange to 0
                float delta = totalTime - timeToStart;
                float fullDelta = totalTime - NumericCountDownDuration;
                float status = delta / fullDelta;
                float scale = Mathf.Lerp(CountDownGetReadyTextEffectSizeChange, 0, status); //auto handle the min/max 

                LayoutCountDown(scale);
            }
            else
            {
                // The shown digit rounds the remaining time up: 2.3 seconds shows "3", and 0.4
                // shows "1".
                countDownLabel.Text = $"{((int)timeToStart + 1)}";
                countDownLabel.FontSize = CountDownFontSize;

                // Only the fractional part drives the pulse. With 2.3 seconds left, 0.3 × 0.5 =
                // 0.15 gives scale 1.15; just above 2.0 the scale is back near 1.0.
                float scale = (timeToStart - (int)timeToStart) * CountDownTextEffectSizeChange;

                LayoutCountDown(scale);
            }

            if (timeToStart <= 0)
            {
                StartCoroutine(ShowStartText());
            }
        }

        /// <summary>
        /// Creates the countdown dialog on first use only, so calling this each tick only refreshes
        /// the shown time.
        /// </summary>
        public void UpdateEventStartCountdownDialog(double time)
        {
            ShowEventStartCountdownDialog();
            eventStartCountdownDialog.SetCountdownValue(TimeFormatter.Format(time, TimeFormat.Style4));
        }

        public void HideOnlineRaceCountdownDialog()
        {
            if (eventStartCountdownDialog == null)
            {
                return;
            }
            eventStartCountdownDialog.Hide();
        }

        /// <summary>
        /// Only tutorial mode changes the menu button: its listeners are replaced, so a click skips
        /// the tutorial instead of opening the menu, and it shows a close icon.
        /// </summary>
        public void UpdateMainButton(bool tutorial)
        {
            if (!tutorial)
            {
                return;
            }
            menuButton.OnClick.RemoveAllListeners();
            menuButton.Image.Sprite = Resources.Load<Sprite>(CloseButtonIconPath);
            menuButton.Image.Size = new Vector2(20, 20);
            menuButton.OnClick.AddListener(Controller.SkipTutorial);
        }

        /// <summary>
        /// Tutorial mode hides the pause button. Otherwise race mode gets a stop icon, because its
        /// click ends the ride, and other rides get a pause icon.
        /// </summary>
        public void UpdatePauseButton(bool race, bool tutorial)
        {
            if (tutorial)
            {
                pauseButton.Active = false;
                return;
            }

            pauseButton.Active = true;

            string iconPath = race ? StopButtonIconPath : PauseButtonIconPath;

            pauseButton.Image.Sprite = Resources.Load<Sprite>(iconPath);
            // Drawn at half the sprite's native pixel size.
            pauseButton.Image.Size = pauseButton.Image.NativeSize / 2;
        }

        /// <summary>
        /// Matches the icon chosen in UpdatePauseButton: stop ends a race, and pause toggles a
        /// normal ride. Tutorial mode ignores clicks.
        /// </summary>
        private void PauseButtonClicked()
        {
            if (Controller.TutorialMode)
            {
                return;
            }

            if (Controller.IsRaceMode)
            {
                Controller.EndRide();
            }
            else
            {
                Controller.PauseOrResume();
            }
        }

        /// <summary>
        /// Runs every frame before layout. It syncs the settings-driven flags, dialog flags and
        /// pause-button state, then gives subclasses the chance to change visibility.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            ShowNearbyRidersList = UserSettingsRemote.ShowNearbyRiders;
            ShowDetailAltitudeChart = UserSettingsRemote.ShowAltitudeDetail;

            TrainingPausedDialogDisplayed = dialogsView.IsDialogDisplayed<TrainingPausedDialog>() || dialogsView.IsDialogDisplayed<EndRaceConfirmationDialog>();
            EndRideConfirmationDialogDisplayed = dialogsView.IsDialogDisplayed<EndTrainingConfirmationDialog>();

            // The pause button accepts clicks only while training runs and no cool-down or
            // end-confirmation dialog is open. An open warm-up dialog blocks it except in race
            // mode.
            pauseButton.Interactable =
                (!dialogsView.IsDialogDisplayed<WarmUpDialog>() || Controller.IsRaceMode)
                && !dialogsView.IsDialogDisplayed<CoolDownDialog>()
                && Controller.TrainingRunning
                && !dialogsView.IsDialogDisplayed<EndTrainingConfirmationDialog>()
                && !dialogsView.IsDialogDisplayed<EndRaceConfirmationDialog>();

            UpdateViewsVisibility();

            if (FindRiderView != null)
            {
                UpdateFindRider();
            }
        }

        /// <summary>
        /// Refreshes the open rider-search list at most every UpdateFindRiderListInterval seconds.
        /// It asks the controller to rebuild the list if needed, then passes the full list to the
        /// view, which picks the visible rows.
        /// </summary>
        private void UpdateFindRider()
        {
            if (!FindRiderView.Active)
            {
                return;
            }

            if (Clock.SecondsSince(findRiderLastUpdateTimestamp) < UpdateFindRiderListInterval)
            {
                return;
            }

            findRiderLastUpdateTimestamp = Clock.Now;

            Controller.UpdateRidersListIfNeeded();
            FindRiderView.AllRiders = Controller.GetRidersList();

            FindRiderView.UpdateVisibleRiders();
        }

        /// <summary>
        /// Statistics and rider search are exclusive: opening or closing statistics always closes
        /// rider search, and career points reappear once search is closed.
        /// </summary>
        public virtual void ToggleStatistics()
        {
            StatisticsView.Active = !StatisticsView.Active;

            if (FindRiderView != null)
            {
                FindRiderView.Active = false;
            }

            UpdateCareerPointsViewVisibility();

            //needed because the find rider may push down the infoview
            LayoutChildren();
        }

        /// <summary>
        /// Opening rider search loads the current list at once, without waiting for the throttled
        /// refresh, and always closes statistics.
        /// </summary>
        public virtual void ToggleFindRider()
        {
            if (FindRiderView != null)
            {
                FindRiderView.Active = !FindRiderView.Active;
                if (FindRiderView.Active)
                {
                    ReloadRidersList(Controller.GetRidersList());
                }
            }

            StatisticsView.Active = false;

            UpdateCareerPointsViewVisibility();
        }

        /// <summary>
        /// Ignored while rider search is closed, so a hidden list is never rebuilt.
        /// </summary>
        public void ReloadRidersList(List<RiderWrapper> riders)
        {
            if (FindRiderView == null || !FindRiderView.Active)
            {
                return;
            }

            FindRiderView.ReloadRidersList(riders);
        }

        public bool IsAnyDialogDisplayed => dialogsView.IsAnyDialogDisplayed;

        public void InitCurrentLapView(int currentLap, int totalLaps)
        {
            TrainingTimeView.SetLapIndicator(currentLap, totalLaps);
        }

        /// <summary>
        /// Sets each widget's position for the current screen size. The top-center widgets stack
        /// downward from the training time view, and each widget that is visible pushes the next
        /// one below it.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (currentValuesView != null)
            {
                currentValuesView.Layout(0, 0, 0, 0, TopCenterWidgetsMiddleInset, TopCenterWidgetsMiddleInset, 0, 0);
            }

            if (StatisticsView != null)
            {
                StatisticsView.Size = Size;
                StatisticsView.Position = Vector2.zero;
            }

            dialogsView.Size = Size;

            TrainingTimeView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            menuButton.Layout(1, 0, 1, 0, 0, TopCenterWidgetsMiddleInset, TopCenterWidgetsMiddleInset, 0);
            // The right inset equals the distance from the screen's right edge to the menu
            // button's left edge, plus the gap, so the pause button sits just left of the menu
            // button. For example, width 1920 with the menu's left at 1860 gives an inset of 70.
            pauseButton.Layout(1, 0, 1, 0, 0, TopCenterWidgetsMiddleInset, Width - menuButton.Left + TopCenterWidgetsMiddleInset, 0);

            // The detail altitude chart sits at y 100 on the left, past the safe-area offset.
            DetailAltitudeChart.Position = new Vector2(TopCenterWidgetsMiddleInset + UIUtils.GetSafeLeftOffset(), 100);

            careerPointsView.Top = menuButton.Bottom + TopCenterWidgetsMiddleInset;
            careerPointsView.Right = Width - TopCenterWidgetsMiddleInset;

            // Running y position for the top-center stack. Each active widget below moves it to
            // its own bottom plus the gap.
            float centerWidgetsYPos = TrainingTimeView.Bottom + TopCenterWidgetsTopInset;

            if (LiveSegmentProgressView != null && LiveSegmentProgressView.Active)
            {
                LiveSegmentProgressView.CenterX = Width / 2;
                LiveSegmentProgressView.Top = centerWidgetsYPos;
                centerWidgetsYPos = LiveSegmentProgressView.Bottom + TopCenterWidgetsMiddleInset;
            }

            // The drafting indicator is always placed, but the stack moves down past it only while
            // it is visible.
            DraftingIndicatorView.CenterX = Width / 2;
            DraftingIndicatorView.Top = centerWidgetsYPos;
            if (DraftingIndicatorView.IsVisible)
            {
                centerWidgetsYPos = DraftingIndicatorView.Bottom + TopCenterWidgetsMiddleInset;
            }

            if (MagnetView != null)
            {
                if (MagnetView is DetailMagnetView detailMagnet)
                {
                    detailMagnet.CenterX = Width / 2;
                    detailMagnet.Top = centerWidgetsYPos;
                }
                else if (MagnetView is SimpleMagnetView simpleMagnet)
                {
                    // A simple magnet sits at the top-right, 80 down. While active it pushes
                    // career points below itself instead of below the menu button.
                    simpleMagnet.Layout(1, 0, 1, 0, 0, 80, TopCenterWidgetsMiddleInset, 0);
                    if (simpleMagnet.Active)
                    {
                        careerPointsView.Top = simpleMagnet.Bottom + TopCenterWidgetsMiddleInset;
                    }
                }
            }

            // Runs after the stack is placed, since the notification is positioned under the
            // lowest visible widget.
            LayoutNotificationView();

            // Nearby riders go below the detail altitude chart when it is active (193 down),
            // otherwise at 100 down, where that chart would be.
            NearbyRidersView.Layout(0, 0, 0, 0, TopCenterWidgetsMiddleInset + UIUtils.GetSafeLeftOffset(), DetailAltitudeChart.Active ? 193 : 100, 0, 0);
            AltitudeChart.Width = Width;
            AltitudeChart.Layout(0, 1, 0, 1, 0, 0, 0, 0);

            countDownLabel.Size = Size;

            if (splitResultsView != null)
            {
                splitResultsView.Layout(0, 1, 0, 1, TopCenterWidgetsMiddleInset, 0, 0, TopCenterWidgetsMiddleInset);
            }

            if (FindRiderView != null)
            {
                FindRiderView.Layout(0, 0, 0, 0, 230, 0, 0, 0);
                // Rider search starts 230 from the left and its width is the screen width minus
                // 240. Its height comes from the view's own content.
                FindRiderView.Size = new Vector2(Size.x - 240, FindRiderView.GetViewHeight());
            }

            if (lapCreatedView != null)
            {
                lapCreatedView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                // Moves the lap view to second-to-last among the screen's children, so it draws
                // over nearly everything except the last child.
                lapCreatedView.transform.SetSiblingIndex(transform.childCount - 2);
            }

            if (InstructionsView != null && InstructionsView.Active)
            {
                InstructionsView.Size = Size;
            }
        }

        /// <summary>
        /// Try to position notification under already visible widgets, so that they don't overlap each other
        /// </summary>
        protected override void LayoutNotificationView()
        {
            // The anchor is picked by priority: an active detail magnet, then a visible drafting
            // indicator, then an active live segment, and otherwise the training time view. While
            // a notification is shown it is only moved down, never up, so it does not jump upward
            // while on screen.
            notificationView.CenterX = Width / 2;

            float notificationTopPosition;
            if (MagnetView != null && MagnetView.Active && MagnetView is DetailMagnetView detailMagnetView)
            {
                notificationTopPosition = MagnetView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else if (DraftingIndicatorView.IsVisible)
            {
                notificationTopPosition = DraftingIndicatorView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else if (LiveSegmentProgressView != null && LiveSegmentProgressView.Active)
            {
                notificationTopPosition = LiveSegmentProgressView.Bottom + TopCenterWidgetsMiddleInset;
            }
            else
            {
                notificationTopPosition = TrainingTimeView.Bottom + TopCenterWidgetsTopInset;
            }

            if (!notificationView.IsNotificationShown || notificationView.Top < notificationTopPosition)
            {
                notificationView.Top = notificationTopPosition;
            }

            notificationView.CenterX = Width / 2;
        }

        /// <summary>
        /// Creates the splits view only once and passes its controller to the training controller.
        /// </summary>
        public void ShowSplitsView()
        {
            if (splitResultsView != null)
            {
                return;
            }

            splitResultsView = UIRect.Create<SplitResultsView>(transform);
            Controller.SplitsController = splitResultsView.Controller;
            NeedsLayoutChildren = true;
        }

        public void HideSplitsView()
        {
            if (splitResultsView == null)
            {
                return;
            }

            Destroy(splitResultsView.gameObject);
        }

        /// <summary>
        /// Tutorial mode never pauses with a dialog. An open end-training confirmation is hidden
        /// first so the two dialogs do not stack. Resume continues the ride, and the right button
        /// finishes and closes it.
        /// </summary>
        public void ShowTrainingPausedDialog()
        {
            if (Controller.TutorialMode)
            {
                return;
            }

            var endTrainingDialog = dialogsView.GetDialog<EndTrainingConfirmationDialog>();

            if (endTrainingDialog != null)
            {
                endTrainingDialog.Hide();
            }

            var trainingPausedDialog = dialogsView.ShowDialog<TrainingPausedDialog>();
            trainingPausedDialog.MainButtonClickAction = () => { Controller.ResumeTraining(); };
            trainingPausedDialog.RightButtonClickAction = () =>
            {
                Controller.FinishTraining();
                Controller.Close();
            };
        }

        /// <summary>
        /// Opens the dialog only if it is not already showing. Confirming finishes the training and
        /// closes the screen.
        /// </summary>
        public void ShowSkipTutorialConfirmationDialog()
        {
            if (dialogsView.IsDialogDisplayed<SkipTutorialDialog>())
            {
                return;
            }

            var skipTutorialDialog = dialogsView.ShowDialog<SkipTutorialDialog>();
            skipTutorialDialog.MainButtonClickAction = () =>
            {
                Controller.FinishTraining();
                Controller.Close();
            };
        }

        public void ShowGroupRideLeaderDisconnectedDialog()
        {
            if (dialogsView.IsDialogDisplayed<GroupRideLeaderDisconnectedDialog>())
            {
                return;
            }

            dialogsView.ShowDialog<GroupRideLeaderDisconnectedDialog>();
            // Unity's Invoke calls the hide method by name after 10 seconds.
            Invoke(nameof(HideGroupRideLeaderDisconnectedDialog), TopCenterWidgetsMiddleInset);
        }

        public void HideGroupRideLeaderDisconnectedDialog()
        {
            dialogsView.HideDialog<GroupRideLeaderDisconnectedDialog>();
        }

        private void CancelWarmupAction()
        {
            Controller.FinishWarmUp();
            Controller.Close();
        }

        /// <summary>
        /// In event mode the warm-up dialog sits alongside the start countdown, with no main button
        /// and no footer text. Escape then ends the warm-up and closes the screen. Otherwise the
        /// main button ends the warm-up and starts training.
        /// </summary>
        public void ShowWarmUpDialog(bool eventMode)
        {
            if (eventMode)
            {
                ShowEventStartCountdownDialog();
                warmUpDialog = dialogsView.ShowDialog<WarmUpDialog>();
                warmUpDialog.MainButton.Active = false;
                warmUpDialog.FooterInfoTextLabel.Active = false;
                warmUpDialog.EscapeAction = CancelWarmupAction;
            }
            else
            {
                warmUpDialog = dialogsView.ShowDialog<WarmUpDialog>();
                warmUpDialog.MainButtonClickAction = () =>
                {
                    Controller.FinishWarmUp();
                    Controller.StartTraining();
                };
            }
        }


        public virtual void UpdateLapButton(bool isMultiLap)
        {
            NeedsLayoutChildren = true;
        }

        public void HideDialog<T>() where T : BaseDialog
        {
            dialogsView.HideDialog<T>();
        }

        /// <summary>
        /// The field is cleared so SetWarmUpData stops updating a hidden dialog.
        /// </summary>
        public void HideWarmUpDialog()
        {
            if (warmUpDialog == null)
            {
                return;
            }

            warmUpDialog.Hide();
            warmUpDialog = null;
        }

        /// <summary>
        /// Escape does nothing while the screen is not on top or any dialog is open. Otherwise it
        /// closes statistics, then rider search, and only when neither is open does it open the
        /// menu.
        /// </summary>
        public override void OnEscape()
        {
            if (!IsOnTop)
            {
                return;
            }

            if (dialogsView.IsAnyDialogDisplayed)
            {
                return;
            }

            if (StatisticsView != null && StatisticsView.Active)
            {
                ToggleStatistics();
            }
            else if (FindRiderView != null && FindRiderView.Active)
            {
                ToggleFindRider();
            }
            else
            {
                Controller.ShowMenu();
            }
        }

        /// <summary>
        /// Confirming the cool-down ends it and closes the screen.
        /// </summary>
        public void ShowCooldownDialog()
        {
            coolDownDialog = dialogsView.ShowDialog<CoolDownDialog>();
            coolDownDialog.MainButtonClickAction = () =>
            {
                Controller.FinishCoolDown();
                Controller.Close();
            };
        }

        public void HideCoolDownDialog()
        {
            if (coolDownDialog == null)
            {
                return;
            }

            coolDownDialog.Hide();
            coolDownDialog = null;
        }

        /// <summary>
        /// Looks up what to ride next. In instant group ride mode that is the next instant ride and
        /// its route; otherwise it is the controller's next route. If no route is found, training
        /// is finished, followed by cool-down in instant group mode or closing otherwise, and a
        /// failure analytics event is sent without waiting. OnRideNextVariantShow fires only when
        /// the dialog is shown.
        /// </summary>
        public async void ShowRideNextDialog()
        {
            var dialogType = Controller.InstantGroupRideMode ? RideNextDialogType.InstantGroupRide : RideNextDialogType.Default;
            
            InstantRideInfoData instantRideInfoData = null;
            RouteInfoData nextRoute = null;
            if (Controller.InstantGroupRideMode)
            {
                instantRideInfoData = await Controller.GetNextInstantGroupRide();
                // Without instant ride data there is no route id to look up, so nextRoute stays
                // null and the failure path runs.
                if (instantRideInfoData != null)
                {
                    nextRoute = await Controller.GetRideRoute(instantRideInfoData.RouteId);
                }
            }
            else
            {
                nextRoute = await Controller.GetRideNextRoute();
            }

            if (nextRoute == null)
            {
                Controller.FinishTraining();

                if (Controller.InstantGroupRideMode)
                {
                    Controller.StartCoolDown();
                }
                else
                {
                    Controller.Close();
                }

                new RideNextAnalytics(analyticEventManager, dialogType)
                    .SetAction(RideNextAnalytics.ActionType.FailedToShowDialog)
                    .Send().AsyncCall();

                return;
            }

            ShowRideNextView(dialogType, instantRideInfoData, nextRoute);

            OnRideNextVariantShow?.Invoke();
        }

        /// <summary>
        /// Builds a full-screen ride-next view. The title depends on mode, checked in order:
        /// tutorial, instant group ride, then default. Its main button records the ride end and
        /// closes. Both the right button and the pedaling action start the next ride and differ
        /// only in the analytics call they make.
        /// </summary>
        private void ShowRideNextView(RideNextDialogType dialogType, InstantRideInfoData instantRideInfoData,
            RouteInfoData nextRoute)
        {
            var rideNextDialog = UIRect.Create<RideNextView>(transform, nameof(RideNextView));
            rideNextDialog.Position = Vector2.zero;
            rideNextDialog.Size = Size;

            var model = new RideNextDialogViewModel(nextRoute)
            {
                DialogType = dialogType
            };

            if (Controller.TutorialMode)
            {
                model.TitleText = I18n.Training.Get("nextRouteDialogTitle");
            }
            else if (Controller.InstantGroupRideMode)
            {
                model.TitleText = I18n.Training.Get("pacedRideNextRouteDialogTitle");
                model.InstantRideInfoData = instantRideInfoData;
            }
            else
            {
                model.TitleText = I18n.Training.Get("nextRouteDialogTitleDefault");
            }

            rideNextDialog.Controller.Set(model);

            rideNextDialog.MainButtonClickAction = () =>
            {
                rideNextDialog.Controller.EndRide(nextRoute.Id).AsyncCall();
                Controller.Close();
            };

            rideNextDialog.RightButtonClickAction = () =>
            {
                rideNextDialog.Controller.NextRide(nextRoute.Id).AsyncCall();
                Controller.RideNext(nextRoute, instantRideInfoData);
            };

            rideNextDialog.RideNextAction = () =>
            {
                rideNextDialog.Controller.NextRideWithPedaling(nextRoute.Id).AsyncCall();
                Controller.RideNext(nextRoute, instantRideInfoData);
            };
        }

        /// <summary>
        /// Shown only once per screen, since the field is never reset. Group ride and instant group
        /// ride modes pick their own dialog variant.
        /// </summary>
        private void ShowEventStartCountdownDialog()
        {
            if (eventStartCountdownDialog != null)
            {
                return;
            }

            eventStartCountdownDialog = dialogsView.ShowDialog<EventStartCountdownDialog>();

            if (Controller.GroupRideMode)
            {
                eventStartCountdownDialog.SetGroupRide();
            }
            else if (Controller.InstantGroupRideMode)
            {
                eventStartCountdownDialog.SetInstantGroupRide();
            }
        }

        /// <summary>
        /// Skips a result with an empty list and no user result. Otherwise the open results dialog
        /// is reused, or a new one is shown, and its results are replaced.
        /// </summary>
        public void ShowResultsDialog(List<UserSplitResultData> splitResults, UserSplitResultData userResult)
        {
            if (splitResults?.Count == 0 && userResult == null)
            {
                return;
            }

            ResultsDialog resultsDialog = dialogsView.GetDialog<ResultsDialog>();
            if (resultsDialog == null)
            {
                resultsDialog = dialogsView.ShowDialog<ResultsDialog>();
            }

            resultsDialog.Controller.SetResults(splitResults, userResult);
        }

        /// <summary>
        /// In race mode the end dialog variant is picked by mode: group ride, instant group ride,
        /// or time trial for any race that is not online. Otherwise a plain end-training dialog is
        /// shown. Resume continues the ride. Ending saves the last positions and finishes training,
        /// then starts cool-down for a race or closes the screen otherwise.
        /// </summary>
        public virtual void ShowEndTrainingConfirmationDialog(bool race)
        {
            TwoButtonDialog endDialog;

            if (race)
            {
                endDialog = dialogsView.ShowDialog<EndRaceConfirmationDialog>();

                if (Controller.GroupRideMode)
                {
                    ((EndRaceConfirmationDialog) endDialog).SetGroupRideMode();
                }
                else if (Controller.InstantGroupRideMode)
                {
                    ((EndRaceConfirmationDialog) endDialog).SetInstantGroupRideMode();
                }
                else if (!Controller.OnlineRaceMode)
                {
                    ((EndRaceConfirmationDialog) endDialog).SetTimeTrialMode();
                }
            }
            else
            {
                endDialog = dialogsView.ShowDialog<EndTrainingConfirmationDialog>();
            }

            endDialog.MainButtonClickAction = () => { Controller.ResumeTraining(); };
            endDialog.RightButtonClickAction = () =>
            {
                Controller.SaveLastPositions();
                Controller.FinishTraining();

                if (race)
                {
                    Controller.StartCoolDown();
                }
                else
                {
                    Controller.Close();
                }
            };
        }

        /// <summary>
        /// Shown at most once at a time. Its main button force-closes the screen.
        /// </summary>
        public void ShowEndOnlineRaceConfirmationDialog()
        {
            if (dialogsView.GetDialog<EndOnlineRaceConfirmationDialog>() != null)
            {
                return;
            }

            var endDialog = dialogsView.ShowDialog<EndOnlineRaceConfirmationDialog>();
            endDialog.MainButtonClickAction = () => { Controller.ForceClose(); };
        }

        public void ShowContinueOrRestartDialog()
        {
            if (dialogsView.IsDialogDisplayed<ResumeOrRestartDialog>())
            {
                return;
            }

            var endDialog = dialogsView.ShowDialog<ResumeOrRestartDialog>();
            endDialog.MainButtonClickAction = Controller.ResumeFromSavedPosition;
        }

        /// <summary>
        /// Freezes the dialog's timeout button while the rider is not moving and restarts it once
        /// they move. It does nothing if the dialog is not open.
        /// </summary>
        public void CheckAndUpdateContinueOrRestartDialog(bool moving)
        {
            var dialog = dialogsView.GetDialog<ResumeOrRestartDialog>();

            if (dialog == null)
            {
                return;
            }

            var timeButton = (dialog.RightButton as TimeoutButton);

            if (!moving)
            {
                timeButton.Pause();
            }
            else
            {
                timeButton.Unpause();
            }
        }

        /// <summary>
        /// Returns whether a dialog was found and hidden, so the caller knows if Escape or back was
        /// used up.
        /// </summary>
        public bool HideEndOnlineRaceConfirmationDialog()
        {
            var dialog = dialogsView.GetDialog<EndOnlineRaceConfirmationDialog>();

            if (dialog == null)
            {
                return false;
            }

            dialog.Hide();

            return true;
        }

        /// <summary>
        /// Shows a bottom flash message for 6 seconds announcing that a lap was created.
        /// </summary>
        public void ShowLap(Lap lap)
        {
            var flashMessage = FlashMessageFactory.Create(I18n.Training.Get("trainingLapCreatedMessageText"),
                FlashMessageType.Info, FlashMessageLocation.Bottom, 6f);
            flashMessage.Show();
        }

        /// <summary>
        /// Creates a lap summary view, centered by LayoutChildren, and removes it after 10 seconds
        /// through HideLapView.
        /// </summary>
        public void ShowLap(Lap last, Lap best, int currentLap, int totalLaps)
        {
            lapCreatedView = UIRect.Create<LapCreatedView>(transform);
            lapCreatedView.Set(last, best, currentLap, totalLaps);
            NeedsLayoutChildren = true;

            Invoke(nameof(HideLapView), TopCenterWidgetsMiddleInset);
        }

        private void HideLapView()
        {
            if (lapCreatedView != null)
            {
                Destroy(lapCreatedView.gameObject);
            }
        }

        public void ShowTimeTrialBikeNotAllowed()
        {
            var flashMessage = FlashMessageFactory.Create(I18n.Training.Get("timeTrialBikeNotAllowedForRace"),
                FlashMessageType.Info, FlashMessageLocation.Bottom, 6f);
            flashMessage.Show();
        }

        public void SetTrainingTime(double time)
        {
            TrainingTimeView.SetTrainingTime(time);
        }

        /// <summary>
        /// Does nothing while no warm-up dialog is open. Missing power or heart rate arrives as NaN
        /// and is shown as "N/A".
        /// </summary>
        public void SetWarmUpData(double resistance, double heartRate, double time)
        {
            if (warmUpDialog == null)
            {
                return;
            }

            var (resistanceText, heartRateText, timeText) = FormatWarmupCooldownData(resistance, heartRate, time);

            warmUpDialog.SetPower(resistanceText);
            warmUpDialog.SetHeartRate(heartRateText);
            warmUpDialog.SetTrainingTime(timeText);
        }

        public void SetCoolDownData(double resistance, double heartRate, double time)
        {
            if (coolDownDialog == null)
            {
                return;
            }

            var (resistanceText, heartRateText, timeText) = FormatWarmupCooldownData(resistance, heartRate, time);

            coolDownDialog.SetPower(resistanceText);
            coolDownDialog.SetHeartRate(heartRateText);
            coolDownDialog.SetTrainingTime(timeText);
        }

        /// <summary>
        /// If the view already exists it is only shown again. On first use it is created, hidden
        /// without animation so the show animation starts from hidden, and moved behind other
        /// views. A relayout then makes room for it in the top-center stack.
        /// </summary>
        public void ShowLiveSegmentProgressView(string segmentName, bool animated = false)
        {
            if (LiveSegmentProgressView != null)
            {
                LiveSegmentProgressView.Show(animated);
                return;
            }

            LiveSegmentProgressView = UIRect.Create<LiveSegmentProgressView>(transform, nameof(LiveSegmentProgressView));
            LiveSegmentProgressView.SetName(segmentName);

            LiveSegmentProgressView.Hide(false);
            LiveSegmentProgressView.Show(animated);

            LiveSegmentProgressView.SetAsFirstSibling();
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The view is destroyed, and the field cleared, only once the hide animation finishes. The
        /// relayout then moves widgets below it back up.
        /// </summary>
        public void HideLiveSegmentProgressView(bool animated = false)
        {
            if (LiveSegmentProgressView == null)
            {
                return;
            }

            LiveSegmentProgressView.Hide(animated, () =>
            {
                if (LiveSegmentProgressView != null)
                {
                    Destroy(LiveSegmentProgressView.gameObject);
                    LiveSegmentProgressView = null;
                }

                NeedsLayoutChildren = true;
            });
        }

        /// <summary>
        /// Ignored until ShowLiveSegmentProgressView has created the view. The name, progress,
        /// remaining distance in the given unit system, and segment time are all refreshed on each
        /// call.
        /// </summary>
        public void UpdateLiveSegmentProgressView(ActiveLiveSegment segment, UnitSystem unitSystem)
        {
            if (LiveSegmentProgressView == null)
            {
                return;
            }

            LiveSegmentProgressView.SetName(segment.SegmentName);
            LiveSegmentProgressView.SetProgress((float)segment.SegmentProgress);

            var remainingDistance = FormatDistance(segment.RemainingDistance, unitSystem);

            LiveSegmentProgressView.SetDistance(remainingDistance);

            var segmentTime =
                TimeFormatter.Format(segment.SegmentTime, TimeFormat.Style16);

            LiveSegmentProgressView.SetTime(segmentTime);
        }

        /// <summary>
        /// Called after either panel toggles, so career points follow whether rider search is open.
        /// </summary>
        private void UpdateCareerPointsViewVisibility()
        {
            careerPointsView.Active = ShouldShowCareerPoints;
        }

        /// <summary>
        /// Formats warm-up and cool-down values for display. NaN power or heart rate becomes "N/A",
        /// and time uses TimeFormat.Style1.
        /// </summary>
        private static (string resistanceText, string heartRateText, string timeText) FormatWarmupCooldownData(double resistance, double heartRate, double time)
        {
            string resistanceText = !double.IsNaN(resistance) ? FormatPowerValue(resistance) : "N/A";
            string heartRateText = !double.IsNaN(heartRate) ? FormatHeartRateValue(heartRate) : "N/A";
            string timeText = TimeFormatter.Format(time, TimeFormat.Style1);

            return (resistanceText, heartRateText, timeText);
        }

        #endregion
    }
}
