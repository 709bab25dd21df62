/*
 * Builds and lays out a scrolling summary screen for a finished activity. The screen has a title
 * row with discard and save buttons, a row of metric tiles, a row of career point tiles and an
 * effort chart. Initialize creates every child once, Set and SetCareerPoints fill them from the
 * ride data, and LayoutChildren positions them from top to bottom, leaving no gap where a metric
 * tile is hidden. Button and dialog handlers pass save, discard and FTP update requests to the
 * Controller component attached in Awake, then close the screen. A dialog is not created again
 * while its field is set.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.TabBar;
using Sydenor.UI.Workout.Common.TopBar;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Workout.Activity
{
    public class ActivityDetailScreenBase : BaseWorkoutScreen
    {
        /// <summary>
        /// Fixed width shared by every metric tile and career tile. LayoutChildren moves x to a
        /// tile's Right plus TileSpacing, so with 224 + 24 each visible tile starts 248 units after
        /// the previous one.
        /// </summary>
        private const int InfoViewWidth = 224;
        /// <summary>
        /// Size passed to the effort chart in Set. LayoutChildren later sets the chart width from
        /// the screen width (Width - 320) instead.
        /// </summary>
        private const int WorkoutChartWidth = 1600;
        private const int WorkoutChartHeight = 457;
        private const int TileSpacing = 24;

        public ActivityDetailScreenController Controller { get; private set; }
        
        public override BreadCrumbNavigationMode BreadCrumbNavigationMode
        {
            get { return BreadCrumbNavigationMode.TopMost; }
        }

        /// <summary>
        /// Everything below the top bar is parented to this scroll view's Content. LayoutChildren
        /// sets the Content height from the chart's bottom so the whole summary can scroll.
        /// </summary>
        protected UIScrollView contentScrollView;

        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private UILabel careerLabel;

        protected UIButton discardButton;
        protected UIButton saveButton;
        
        private WorkoutDetailLabelView effortView;
        private WorkoutDetailLabelView durationView;
        private WorkoutDetailLabelView powerView;
        private WorkoutDetailLabelView cadenceView;
        private WorkoutDetailLabelView heartRateView;
        private CareerPointsGainView totalCareerPointsGainedView;
        private CareerPointsGainView rideCareerPointsGainedView;
        private CareerPointsGainView bonusCareerPointsGainedView;
        
        private TabBarView tabBarView;
        protected WorkoutEffortView workoutEffortChart;

        /// <summary>
        /// Non-null while the discard dialog is open. ShowDiscardWorkoutDialog returns early when
        /// this is set, so repeated clicks do not stack dialogs.
        /// </summary>
        protected BaseDialog discardWorkoutDialog;
        /// <summary>
        /// Set when the FTP update dialog is created and not cleared afterwards. Both of that
        /// dialog's actions close the screen.
        /// </summary>
        protected BaseDialog updateFtpDialog;
        
        protected override void Awake()
        {
            base.Awake();
            // The controller is attached here so it already exists when the button handlers and
            // dialog actions created later call into it.
            Controller = this.AddComponent<ActivityDetailScreenController>();
        }

        protected override void Start()
        {
            base.Start();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            KeepActive = true;

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            contentScrollView.Horizontal = false;
            // The vertical scrollbar object is removed and Horizontal is off, so the content only
            // moves vertically and no bar is drawn.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);
            
            titleLabel = LabelFactory.Create(contentScrollView.Content.transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = "titleLabel";
            titleLabel.Text = I18n.Workout.Get("workoutSummary").ToUpper();
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.HorizontalOverflow =  HorizontalWrapMode.Overflow;
            titleLabel.TrimSize();
            
            // Guests get a close button that discards and closes at once, with no confirmation,
            // and the save button is hidden for them below. Other users must confirm the discard
            // in a dialog.
            if (TgManager.IsB2BGuest())
            {
                discardButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, 
                    I18n.General.Get("closeButton"), null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
                discardButton.OnClick.AddListener(() =>
                {
                    Controller.DiscardWorkout();
                    Close();
                });
            }
            else
            {
                discardButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, 
                    I18n.Workout.Get("discard"), null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
                discardButton.OnClick.AddListener(ShowDiscardWorkoutDialog);
            }
            
            discardButton.name = "discardButton";
            discardButton.SetPreferredWidth();
            
            saveButton = ButtonFactory.Workouts.CreateMalachite(contentScrollView.Content.transform, 
                I18n.Workout.Get("saveAndClose"), null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
            saveButton.name = "saveButton";
            // LayoutChildren reads this flag to decide which button takes the right-hand slot.
            saveButton.Hidden = TgManager.IsB2BGuest();
            // Saving always happens first. If the activity produced a successful FTP test, the
            // screen stays open for the FTP dialog, and that dialog closes the screen from either
            // of its actions. Otherwise the screen closes right away.
            saveButton.OnClick.AddListener(() =>
            {
                Controller.SaveWorkout();
                
                if(Controller.ActivityFtpTestResult != null && Controller.ActivityFtpTestResult.Success)
                {
                    ShowUpdateFtpDialog(Controller.ActivityFtpTestResult.NewValue);
                }
                else
                {
                    Close();
                }
            });
            saveButton.SetPreferredWidth();
            
            descriptionLabel = LabelFactory.Create(contentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Text = I18n.Workout.Get("workoutSummaryDescription");
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;
            descriptionLabel.TrimSize();
            
            // All metric tiles except duration start hidden. Set reveals the ones it has data for,
            // and LayoutChildren packs only the visible ones side by side.
            effortView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            effortView.name = "effortView";
            effortView.Width = InfoViewWidth;
            effortView.Hidden = true;

            durationView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            durationView.name = "durationView";
            durationView.Width = InfoViewWidth;

            powerView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            powerView.name = "powerView";
            powerView.Width = InfoViewWidth;
            powerView.Hidden = true;
            
            cadenceView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            cadenceView.name = "cadenceView";
            cadenceView.Width = InfoViewWidth;
            cadenceView.Hidden = true;
            
            heartRateView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            heartRateView.name = "heartRateView";
            heartRateView.Width = InfoViewWidth;
            heartRateView.Hidden = true;

            careerLabel = LabelFactory.Create(contentScrollView.Content.transform, 56, Fonts.Workouts.BarlowCondensed500);
            careerLabel.name = "careerLabel";
            careerLabel.Text = I18n.General.Get("career").ToUpper();
            careerLabel.Color = Colors.Workouts.White;
            careerLabel.Alignment = TextAnchor.MiddleLeft;
            careerLabel.HorizontalOverflow =  HorizontalWrapMode.Overflow;
            careerLabel.TrimSize();

            totalCareerPointsGainedView = UIRect.Create<CareerPointsGainView>(contentScrollView.Content.transform);
            totalCareerPointsGainedView.name = "totalCareerPointsGainedView";
            totalCareerPointsGainedView.Width = InfoViewWidth;
            rideCareerPointsGainedView = UIRect.Create<CareerPointsGainView>(contentScrollView.Content.transform);
            rideCareerPointsGainedView.name = "rideCareerPointsGainedView";
            rideCareerPointsGainedView.Width = InfoViewWidth;
            bonusCareerPointsGainedView = UIRect.Create<CareerPointsGainView>(contentScrollView.Content.transform);
            bonusCareerPointsGainedView.name = "bonusCareerPointsGainedView";
            bonusCareerPointsGainedView.Width = InfoViewWidth;
            
            tabBarView = UIRect.Create<TabBarView>(contentScrollView.Content.transform);
            tabBarView.name = "tabBarView";
            // A single effort tab, selected. The bar itself stays hidden, and LayoutChildren moves
            // the chart up into its place.
            tabBarView.SetTabs(new[] { I18n.Workout.Get("effort").ToUpper() });
            tabBarView.SelectTab(0);
            tabBarView.Hidden = true;

            workoutEffortChart = UIRect.Create<WorkoutEffortView>(contentScrollView.Content.transform);
        }
        
        /// <summary>
        /// Fills the tiles and chart for one ride. The mainRider sample buffers decide which metric
        /// tiles appear, and a missing buffer leaves its tile hidden as Initialize set it. activity
        /// must not be null, since its elapsed time is read unconditionally.
        /// </summary>
        public void Set(WorkoutRider mainRider, ActivityData activity, WorkoutData workout, WorkoutEffortPlotData effortData, ActivityFtpTestResult ftpResult)
        {
            // With an FTP result, the effort tile shows the new FTP value on success and is hidden
            // on failure. Without one, the tile is filled with an effort percentage in malachite
            // instead.
            if (ftpResult != null)
            {
                if (ftpResult.Success)
                {
                    effortView.Hidden = false;
                    Color color = Colors.Workouts.White;
                    effortView.SetTitles(I18n.Workout.Get("newFtpValue"), I18n.Workout.Get("basedOnYourPerformance"));
                    effortView.SetContent(Units.FormatPower(ftpResult.NewValue), color);
                }
                else
                {
                    effortView.Hidden = true;
                }
            }
            else
            {
                int activityEffort = 87;
                Color color = Colors.Workouts.Malachite;
                effortView.SetTitles(I18n.Workout.Get("effort"), I18n.Workout.Get("basedOnYourPerformance"));
                effortView.SetContent($"{activityEffort} %", color);
            }

            durationView.SetTitles(I18n.Workout.Get("duration"), "");
            // Duration is always filled, with an empty subtitle.
            durationView.SetContent(TimeFormatter.Format(activity.ElapsedTimeInSeconds, TimeFormat.Style1));
            
            // Each buffer supplies an average and a maximum. SetValueView turns NaN into N/A, so a
            // buffer with no usable values still yields a visible tile.
            ActivityValuesBuffer powerBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Power);
            
            if (powerBuffer != null)
            {
                double averagePower = powerBuffer.Average;
                double maximumPower = powerBuffer.Maximum;
                powerView.Hidden = false;
                SetValueView(powerView, I18n.Workout.Get("averagePower"), averagePower, maximumPower, Units.FormatPower);
            }
            
            ActivityValuesBuffer cadenceBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Cadence);
            
            if (cadenceBuffer != null)
            {
                double averageCadence = cadenceBuffer.Average;
                double maximumCadence = cadenceBuffer.Maximum;
                cadenceView.Hidden = false;
                SetValueView(cadenceView, I18n.Workout.Get("averageCadence"), averageCadence, maximumCadence, Units.FormatCadence);
            }
            
            ActivityValuesBuffer heartRateBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.HeartRate);
            
            if (heartRateBuffer != null)
            {
                double averageHeartRate = heartRateBuffer.Average;
                double maximumHeartRate = heartRateBuffer.Maximum;
                heartRateView.Hidden = false;
                SetValueView(heartRateView, I18n.Workout.Get("averageHeartRate"), averageHeartRate, maximumHeartRate, Units.FormatHeartRate);
            }

            // The chart receives the workout plan and the effort plot at the fixed chart size.
            workoutEffortChart.Set(workout, effortData, WorkoutChartWidth, WorkoutChartHeight);
        }

        /// <summary>
        /// The total tile always shows ride plus bonus. Example: ride 40 and bonus 10 give the
        /// subtitle "40 + 10", a total of 50, and both breakdown tiles active showing 40 and 10.
        /// With a bonus of 0 or less, the subtitle is empty and both breakdown tiles are
        /// deactivated, though LayoutChildren still reserves their positions.
        /// </summary>
        public void SetCareerPoints(int rideCareerPoints, int bonusCareerPoints)
        {
            bool shouldShowBonusPoints = bonusCareerPoints > 0;
            string bonusPointsText = shouldShowBonusPoints ? $"{rideCareerPoints} + {bonusCareerPoints}" : "";
            
            totalCareerPointsGainedView.SetTitles(I18n.Other.Get("sydenorExperienceAllTitle"), bonusPointsText);
            totalCareerPointsGainedView.SetContent(rideCareerPoints + bonusCareerPoints, Colors.Workouts.Jonquil);
            
            rideCareerPointsGainedView.Active = shouldShowBonusPoints;
            bonusCareerPointsGainedView.Active = shouldShowBonusPoints;

            if (shouldShowBonusPoints)
            {
                rideCareerPointsGainedView.SetTitles(I18n.Other.Get("sydenorCoinsRideTitle"), I18n.Other.Get("sydenorCoinsRideDescription"));
                rideCareerPointsGainedView.SetContent(rideCareerPoints);
                bonusCareerPointsGainedView.SetTitles(I18n.Other.Get("sydenorCoinsBonusTitle"), I18n.Other.Get("sydenorCoinsBonusDescription"));
                bonusCareerPointsGainedView.SetContent(bonusCareerPoints);
            }
        }

        /// <summary>
        /// Puts the average in the tile's content and the maximum in the subtitle, using the
        /// localized maximumValueFormat string. A NaN on either side shows "N/A" without calling
        /// the formatter, and formatted text is upper-cased.
        /// </summary>
        private void SetValueView(WorkoutDetailLabelView view, string title, double average, double max, Func<double, string> valueFormatFunc)
        {
            string averageText = double.IsNaN(average) ? "N/A" : valueFormatFunc(average).ToUpper();
            string maximumText = double.IsNaN(max) ? "N/A" : valueFormatFunc(max).ToUpper();
            
            view.SetTitles(title, string.Format(I18n.Workout.Get("maximumValueFormat"), maximumText));
            view.SetContent(averageText);
        }

        /// <summary>
        /// The field guard keeps a single discard dialog. Cancel hides the dialog and clears the
        /// field, so it can be opened again. Discard tells the controller to discard, hides the
        /// dialog and closes the screen.
        /// </summary>
        public virtual void ShowDiscardWorkoutDialog()
        {
            if (discardWorkoutDialog != null)
            {
                return;
            }

            discardWorkoutDialog = UIRect.Create<BaseDialog>();
            discardWorkoutDialog.SetTitle(I18n.Workout.Get("discardWorkoutDialogTitle").ToUpper());
            discardWorkoutDialog.SetMessage(I18n.Workout.Get("discardWorkoutDialogDescription"));
            // Cancel goes through HideDiscardWorkoutDialog so that the field is reset.
            DialogAction cancel = new DialogAction(I18n.Workout.Get("cancel"), DialogActionStyle.Cancel, HideDiscardWorkoutDialog);
            DialogAction discard = new DialogAction(I18n.Workout.Get("discard"), DialogActionStyle.Destructive, () =>
            {
                Controller.DiscardWorkout();
                HideDialog(discardWorkoutDialog);
                Close();
            });
            discardWorkoutDialog.AddAction(cancel);
            discardWorkoutDialog.AddAction(discard);
            discardWorkoutDialog.SetPreferredSize();
            ShowDialog(discardWorkoutDialog);
        }

        protected virtual void HideDiscardWorkoutDialog()
        {
            HideDialog(discardWorkoutDialog);
            discardWorkoutDialog = null;
        }

        /// <summary>
        /// Offers to apply the new FTP value shown in the message. Update calls the controller
        /// before closing, while the other action only hides the dialog and closes, leaving FTP
        /// unchanged. Either way the screen closes, and SaveWorkout has already run in the save
        /// handler.
        /// </summary>
        public virtual void ShowUpdateFtpDialog(int newValue)
        {
            if (updateFtpDialog != null)
            {
                return;
            }

            updateFtpDialog = UIRect.Create<BaseDialog>();
            updateFtpDialog.SetTitle(I18n.Workout.Get("updateFtpDialogTitle").ToUpper());
            updateFtpDialog.SetMessage(string.Format(I18n.Workout.Get("updateFtpDialogMessage"), Units.FormatPower(newValue)));
            DialogAction update = new DialogAction(I18n.Workout.Get("updateFtpDialogUpdateButton"), DialogActionStyle.Default, () =>
            {
                Controller.UpdateFtp();
                HideDialog(updateFtpDialog);
                Close();
            });
            DialogAction discard = new DialogAction(I18n.Workout.Get("updateFtpDialogDiscardButton"), DialogActionStyle.Cancel, () =>
            {
                HideDialog(updateFtpDialog);
                Close();
            });
            updateFtpDialog.AddAction(discard);
            updateFtpDialog.AddAction(update);
            updateFtpDialog.SetPreferredSize();
            ShowDialog(updateFtpDialog);
        }

        /// <summary>
        /// Positions children from top to bottom, placing each row relative to the bottom of the
        /// one above it, with a left margin of 160 throughout.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The scroll view fills the whole area under the top bar.
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0f, 0.5f, 0f, 0f, topBar.Bottom, 0f, 0f);
            
            titleLabel.Position = new Vector2(160, 80);

            // When save is hidden (guest), discard takes save's right-hand slot. Otherwise discard
            // sits 24 units left of save, vertically centred on it.
            if (saveButton.Hidden)
            {
                discardButton.Layout(1f, 0f, 1f, 0f, 0f, 92f, 160f, 0f);
            }
            else
            {
                saveButton.Layout(1f, 0f, 1f, 0f, 0f, 92f, 160f, 0f);
                discardButton.CenterY = saveButton.CenterY;
                discardButton.Right = saveButton.Left - 24;
            }

            descriptionLabel.Position = new Vector2(160, 208);
            float infoViewsTop = descriptionLabel.Bottom + 80;
            // Running x cursor. Each tile is placed at x, and x moves past it only if the tile is
            // visible, so a hidden tile sits under the next one and leaves no gap. Example: with
            // effort hidden and duration visible, both are placed at 160 and power at 160 + 224 +
            // 24 = 408.
            float x = 160;
            
            effortView.Position = new Vector2(x, infoViewsTop);
            if (!effortView.Hidden)
            {
                x = effortView.Right + TileSpacing;
            }
            
            durationView.Position = new Vector2(x, infoViewsTop);
            if (!durationView.Hidden)
            {
                x = durationView.Right + TileSpacing;
            }
            
            powerView.Position = new Vector2(x, infoViewsTop);
            if (!powerView.Hidden)
            {
                x = powerView.Right + TileSpacing;
            }
            
            cadenceView.Position = new Vector2(x, infoViewsTop);
            if (!cadenceView.Hidden)
            {
                x = cadenceView.Right + TileSpacing;
            }
            
            // Heart rate is last in the row, so x is not advanced after it.
            heartRateView.Position = new Vector2(x, infoViewsTop);

            careerLabel.Left = 160;
            // Measured from the effort tile's bottom, which shares the row's top even when that
            // tile is hidden.
            careerLabel.Top = effortView.Bottom + 96;
            infoViewsTop = careerLabel.Bottom + 48;
            x = 160;
            
            // Career tiles always advance x, whether active or not, so the ride and bonus tiles
            // keep fixed slots after the total tile.
            totalCareerPointsGainedView.Position = new Vector2(x, infoViewsTop);
            x = totalCareerPointsGainedView.Right + TileSpacing;
            rideCareerPointsGainedView.Position = new Vector2(x, infoViewsTop);
            x = rideCareerPointsGainedView.Right + TileSpacing;
            bonusCareerPointsGainedView.Position = new Vector2(x, infoViewsTop);
            
            tabBarView.Left = 160;
            tabBarView.Top = totalCareerPointsGainedView.Bottom + 120;

            workoutEffortChart.Width = Width - 320;
            workoutEffortChart.Left = 160;

            if (!tabBarView.Hidden)
            {
                workoutEffortChart.Top = tabBarView.Bottom + 48;
            }
            else
            {
                // effort tab not shown so we put chart where effort tab was
                workoutEffortChart.Top = tabBarView.Top;
            }
            
            // Content ends 96 units below the chart, so scrolling reaches the whole summary.
            contentScrollView.Content.Height = workoutEffortChart.Bottom + 96;
        }
    }
}
