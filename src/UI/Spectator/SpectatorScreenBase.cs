/*
 * Builds a spectator screen on top of the route training screen. Initialize creates the close
 * button, the altitude charts, the nearby riders panel, the countdown label, the time view, the
 * riders list, the splits view and the current-values panel, and hands their controllers to the
 * SpectatorScreenController. The controller then drives the countdown, the time and the
 * followed-rider popup through the public methods here. Update refreshes the riders list every
 * half second while it is visible, and LayoutChildren places every view after the base layout.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using Sydenor.UI.Spectator.SplitsResults;
using UnityEngine.EventSystems;
using Sydenor.UI.Career;
using Sydenor.UI.Workout.Career;
using Color = UnityEngine.Color;
using Screen = UnityEngine.Device.Screen;

namespace Sydenor.UI.Spectator {
    public abstract class SpectatorScreenBase : BaseRouteTrainingScreen {
        /// <summary>
        /// Initialize calls this once and at once wires the returned view's search field, list and
        /// follow-leader switch, so those members must already exist when it returns.
        /// </summary>
        protected abstract RidersViewBase CreateRidersView();

        protected SpectatorNoRiderDialog noRiderDialog;

        public UIButton CloseButton { get; protected set; }
        public TrainingTimeView TrainingTimeView { get; private set; }
        public NearbyRidersViewBase NearbyRidersView { get; private set; }

        public TrainingAltitudeChartView AltitudeChart { get; private set; }
        public DetailAltitudeChartView DetailAltitudeChart { get; private set; }
        public SpectatorFollowedRiderInfoView FollowedRiderInfoView { get; private set; }
        
        public RidersViewBase RidersView { get; private set; } 
        public SplitsResultsView SplitsView { get; private set; }

        /// <summary>
        /// Null when the base controller is not a SpectatorScreenController; Initialize
        /// dereferences it without checks, so CreateController must return this type.
        /// </summary>
        public SpectatorScreenController Controller => controller as SpectatorScreenController;

        private const double UpdateRidersListInterval = 0.5;

        /// <summary>
        /// Clock time of the last riders list refresh, compared against Clock.Now in Update.
        /// </summary>
        private TimeSpan ridersListUpdatedTimestamp;
        private CurrentValuesViewBase currentValuesView;
        private UILabel countdownLabel;

        protected override void Initialize() {
            base.Initialize();

            var closeButtonIcon = Resources.Load<Sprite>("Images/Icons/menu-end-ride");
            CloseButton = ButtonFactory.CreateBlack(transform, null, closeButtonIcon, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Image.Size = CloseButton.Image.NativeSize / 4;
            CloseButton.OnClick.AddListener(Controller.Close);
            
            AltitudeChart = UIRect.Create<TrainingAltitudeChartView>(transform);
            Controller.AltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;
            // Pins on the overview chart can be clicked but not dragged.
            Controller.AltitudeChartController.SpectatorMode = true;
            Controller.AltitudeChartController.AllowPinClick = true;
            Controller.AltitudeChartController.AllowPinDrag = false;
            
            DetailAltitudeChart = UIRect.Create<DetailAltitudeChartView>(transform);
            Controller.DetailAltitudeChartController = DetailAltitudeChart.Controller as DetailAltitudeChartController;
            Controller.DetailAltitudeChartController.SpectatorMode = true;

            NearbyRidersView = UIRect.Create<NearbyRidersViewDesktop>(transform);
            Controller.NearbyRidersController = NearbyRidersView.Controller;
            Controller.NearbyRidersController.SpectatorMode = true;
            // Nearby riders and the riders list both take their ranks from the same controller
            // function, so the two panels show the same order.
            Controller.NearbyRidersController.GetOnlineRaceRiderRankFunc = Controller.GetRiderRank;
            
            countdownLabel = UIRect.Create<UILabel>(transform, "countdownLabel");
            countdownLabel.Font = Fonts.DriveMonoExtraBold;
            countdownLabel.FontSize = 300;
            countdownLabel.Color = Colors.White;
            countdownLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            countdownLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            // Hidden until UpdateCountdownLabel decides the start is close enough.
            countdownLabel.Active = false;
            
            TrainingTimeView = UIRect.Create<TrainingTimeView>(transform);
            
            RidersView = CreateRidersView();
            RidersView.SearchInputField.OnValueChanged.AddListener(Controller.SearchRiders);
            RidersView.Active = false;
            RidersView.RidersListView.GetRiderRankFunc = Controller.GetRiderRank;
            RidersView.RidersListView.RiderClickedAction = Controller.FollowRider;
            RidersView.FollowLeaderSwitch.OnValueChanged.AddListener(isOn => {
                Controller.FollowLeader = isOn;
            });

            SplitsView = UIRect.Create<SplitsResultsView>(transform);
            SplitsView.SpectatorScreenController = Controller;
            SplitsView.Active = false;

            currentValuesView = UIRect.Create<CurrentValuesView>(transform);
            Controller.CurrentValuesViewController = currentValuesView.Controller;
            Controller.CurrentValuesViewController.SpectatorMode = true;
            
            // Moving dialogs to the last sibling makes Unity UI draw them above every view created
            // earlier in this method.
            dialogsView.SetAsLastSibling();
        }

        protected override BaseTrainingScreenController CreateController() {
            return gameObject.AddComponent<SpectatorScreenController>();
        }

        protected override BaseTrainingCareerPointsView CreateCareerPointsView() {
            return null;
        }

        protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView() {
            return null;
        }

        protected override void Update() {
            base.Update();
            
            // The timestamp is reset before the controller is asked for data, so the half-second
            // interval restarts even when the refresh below is skipped.
            if (RidersView.Active && Clock.SecondsSince(ridersListUpdatedTimestamp) > UpdateRidersListInterval) {
                ridersListUpdatedTimestamp = Clock.Now;
                
                // When CheckRidersListDataReload returns true, the list is left as it is until the
                // next interval.
                if (Controller != null && !Controller.CheckRidersListDataReload()) {
                    Controller.UpdateRidersListIfNeeded();
                    RidersView.AllRiders = Controller.GetRidersList();
                    RidersView.UpdateVisibleRiders();
                }
            }
        }

        public void SetTrainingTime(double time, double gap = double.MinValue) {
            // Before the start the time is negative and is shown as a positive count: -2.3 becomes
            // 3.3.
            if (time < 0) {
                time = -time+1; // add one second so we cannot display 0.x but only 1.x because of the rounding down coed
            }
            TrainingTimeView.SetTrainingTime(time, gap);
        }

        public void UpdateCountdownLabel(double timeToStart) {
            // The countdown shows from 5 seconds before the start until 1 second after: at 4.9 it
            // shows, at 5 it hides, at -0.99 it shows GO, and at -1 it hides.
            var shouldDisplayCountdown = timeToStart < 5 && timeToStart > -1;
            countdownLabel.Active = shouldDisplayCountdown;
            if (!shouldDisplayCountdown) {
                return;
            }
            // The cast truncates, so 2.3 shows "3" with a scale of 1 + 0.3/2 = 1.15. The label
            // shrinks toward 1 within each second. At exactly 0 it shows GO at a scale of 1.
            if (timeToStart > 0) {
                countdownLabel.Text = ((int)timeToStart+1).ToString();
                countdownLabel.SetScale( 1 + (float)(timeToStart - (int)timeToStart) / 2);
            }
            else {
                countdownLabel.Text = "GO";
                // After the start the fraction is negative: -0.4 gives a scale of 1 - 0.4/6, about
                // 0.93, so GO shrinks gently.
                countdownLabel.SetScale( 1 + (float)(timeToStart - (int)timeToStart) / 6);
            }
            
            // The label is centred again after each text and scale change so it stays in the
            // middle of the screen.
            countdownLabel.Center = Size / 2;
        }
        
        public void ShowFollowedRiderInfoView( IRouteRider rider) {
            // Cancelling the pending hide restarts the 10-second timer on every call, so repeated
            // follows keep the popup open.
            CancelInvoke(nameof(HideFollowedRiderInfoView));

            // The view is created lazily. After HideFollowedRiderInfoView destroys it, Unity's
            // null check reports it as null, so it is made again here.
            if (FollowedRiderInfoView == null) {
                FollowedRiderInfoView = UIRect.Create<SpectatorFollowedRiderInfoView>(transform);
            }
            FollowedRiderInfoView.SetRider(rider, Controller.ExternalRace);
            LayoutChildren();
            // The hide is scheduled by method name through Invoke, so renaming
            // HideFollowedRiderInfoView would break both this call and CancelInvoke.
            Invoke(nameof(HideFollowedRiderInfoView), 10.0f);
        }

        public void HideFollowedRiderInfoView() {
            if (FollowedRiderInfoView != null) {
                Destroy(FollowedRiderInfoView.gameObject);
            }
        }

        public void ShowNoRiderDialog() {
            // While a dialog reference is held, repeated calls do nothing, so dialogs do not
            // stack.
            if (noRiderDialog != null) {
                return;
            }

            noRiderDialog = dialogsView.ShowDialog<SpectatorNoRiderDialog>();
            // The dialog's main button leaves the spectator screen through the same path as the
            // close button.
            noRiderDialog.MainButtonClickAction = () => { Controller.Close(); };
        }

        public void HideNoRiderDialog() {
            if (noRiderDialog != null) {
                noRiderDialog.Hide();
            }
        }

        /// <summary>
        /// The riders list and the splits view never show together: opening either one hides the
        /// other.
        /// </summary>
        public virtual void ToggleRidersList() {
            if (RidersView == null) {
                return;
            }
            
            if (SplitsView != null) {
                SplitsView.Active = false;
            }
            
            RidersView.Active = !RidersView.Active;
        }

        public virtual void ToggleSplitsView() {
            if (SplitsView == null) {
                return;
            }

            if (RidersView != null) {
                RidersView.Active = false;
            }
            
            SplitsView.Active = !SplitsView.Active;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            CloseButton.Top = 10;
            // Buttons are placed from right to left, each 10 units left of the previous one: menu,
            // close, change view, then the video mode buttons.
            CloseButton.Right = menuButton.Left - 10;
            LayoutChangeViewButton(CloseButton.Left - 10);
            LayoutVideoModeButtons(changeViewModeButton);
            AltitudeChart.Width = Width; // for some reason the percent don't work when embedded in a haystack leading to explode the width of the profile
            AltitudeChart.Layout(0.0f, 1.0f, 0.0f, 1.0f, 0.0f, 0.0f);
            DetailAltitudeChart.Layout(0, 0, 0, 0, 10, 100, 0, 0);
            // Nearby riders drop to 193 from the top when the detail chart is active, so they sit
            // below it instead of at 100.
            NearbyRidersView.Layout(0, 0, 0, 0, 10, DetailAltitudeChart.Active ? 193 : 100 , 0, 0);
            currentValuesView.Layout(0, 0, 0, 0, 10, 10, 0, 0);
            
            countdownLabel.Center = Size / 2;
            
            TrainingTimeView.Layout(0.5f, 0f, 0.5f, 0f);
            
            if (FollowedRiderInfoView != null) {
                FollowedRiderInfoView.Layout(0.5f, 0f, 0.5f, 0f, 0, 50);
            }

            RidersView.Layout(0, 0, 0, 0, 230, 0, 0, 0);
            // The panels start 230 from the left and are 240 narrower than the screen, leaving a
            // 10-unit right margin. Their height stops above the altitude chart.
            RidersView.Size = new Vector2(Size.x - 240, Size.y - AltitudeChart.Size.y);
            
            if (SplitsView != null) {
                SplitsView.Layout(0, 0, 0, 0, 230, 0, 0, 0);
                SplitsView.Size = new Vector2(Size.x - 240, Size.y - AltitudeChart.Size.y);
            }

            // Dialogs cover the whole screen so they line up with the current size after every
            // layout.
            dialogsView.Size = Size;
        }

        public override void OnEscape() {
            // Escape is ignored when another screen is on top or a dialog is open. Otherwise it
            // closes the splits view first, then the riders list, and opens the menu only when
            // neither is showing.
            if (!IsOnTop) {
                return;
            }
            if (dialogsView.IsAnyDialogDisplayed) {
                return;
            }

            if (SplitsView != null && SplitsView.Active) {
                ToggleSplitsView();
                return;
            }

            if (RidersView != null && RidersView.Active) {
                ToggleRidersList();
                return;
            }
            
            Controller.ShowMenu();
        }
    }
}
