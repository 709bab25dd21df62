/*
 * Shows one training plan as a dashboard tile page: its name, its description, two stat labels for
 * block count and weekly workload hours, a background image, and an action button that opens the
 * plan's detail screen. The view owns a TrainingPlanPageViewController added in Awake. Set stores
 * the plan in it, and both the button handler and the Data property read it from there. Initialize
 * wires the button and measures a maximum description height, which LayoutChildren uses to cap the
 * small title while centring title and description vertically.
 */
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Dashboard.Workout;
using Sydenor.Backend.TrainingPlan.Model;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Workout.TrainingPlan;
using System;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Workout
{
    public class TrainingPlanPageView : ActionTilePageDetailView
    {
        const string DurationIconPath  = "Images/Icons/icon-tp-duration";
        const string FrequencyIconPath = "Images/Icons/icon-clock-new";

        UIImageLabel durationLabel;
        UIImageLabel frequencyLabel;
        float maxSmallTitleHeight;

        TrainingPlanPageViewController controller;

        public TrainingPlanItem Data => controller.Data;

        protected override void Awake()
        {
            base.Awake();

            // Added in Awake so the controller exists before Initialize subscribes its method to
            // the button.
            controller = gameObject.AddComponent<TrainingPlanPageViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            ActionButton.Text = I18n.Dashboard.Get("workoutTileTrainingPlanActionButton");
            ActionButton.SetPreferredWidth();
            // Clicks before Set do nothing, because the controller returns early without data.
            ActionButton.OnClick.AddListener(controller.ShowWorkoutDetailScreen);
            ActionButton.Active = true;

            durationLabel  = AddStat(DurationIconPath, 17);
            frequencyLabel = AddStat(FrequencyIconPath, 17);

            SmallTitleLabel.Label.FontSize          = 14;
            SmallTitleLabel.Label.EnableWordWrapping = true;
            SmallTitleLabel.Label.OverflowMode      = TextOverflowModes.Truncate;
            SmallTitleLabel.Label.VerticalAlignment = VerticalAlignmentOptions.Top;

            MainTitleLabel.EnableWordWrapping  = false;
            MainTitleLabel.VerticalAlignment = VerticalAlignmentOptions.Bottom;

            // Measured after the font settings above, so the cap matches the 14-size wrapped text.
            maxSmallTitleHeight = TilePageView.MeasurePreferredHeight(SmallTitleLabel.Label, 4);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            MainTitleLabel.TrimHeight();

            // The chained assignment gives both the container and its inner label the same 176
            // width.
            SmallTitleLabel.Width = SmallTitleLabel.Label.Width = 176;
            // The height is the trimmed text height at that width, capped at maxSmallTitleHeight;
            // the Truncate overflow mode cuts longer text.
            SmallTitleLabel.Height = SmallTitleLabel.Label.Height =
                                         Math.Min(maxSmallTitleHeight, SmallTitleLabel.Label.GetTrimmedSize(SmallTitleLabel.Width).y);
            // Centres title, an 8-unit gap and description as one block: Height 230, title 30 and
            // description 60 give a title top of (230-98)/2 = 66.
            MainTitleLabel.Top     = (Height - (SmallTitleLabel.Height + MainTitleLabel.Height + 8)) * .5f;
            SmallTitleLabel.Top    = MainTitleLabel.Bottom + 8;

            // The background is scaled to the page height with its aspect kept and centred
            // horizontally.
            BackgroundImageView.SetHeightPreserveAspect(Height);
            BackgroundImageView.CenterX = Width * .5f;
        }

        public void Set(TrainingPlanItem data)
        {
            controller.Set(data);

            MainTitleLabel.Text = data.Name;
            SmallTitleLabel.Text = data.Description;

            durationLabel.Text = I18n.Workout.Get("trainingPlanDurationValue", data.BlocksCount);
            durationLabel.TrimSize();

            // Weekly workload hours are rounded to the nearest whole number, so 3h40m (3.67 h)
            // shows as 4.
            frequencyLabel.Text = I18n.Workout.Get("trainingPlanWorkloadValue", Mathf.RoundToInt((float)data.AverageWorkloadPerWeek.TotalHours));
            frequencyLabel.TrimSize();

            // The image is replaced only when the plan has a non-empty URL; otherwise the current
            // image stays.
            if (!string.IsNullOrEmpty(data.BackgroundImageUrl?.AbsoluteUri))
            {
                BackgroundImageView.Url = data.BackgroundImageUrl?.AbsoluteUri;
            }
        }
    }

    public class TrainingPlanPageViewController : ViewController
    {
        public TrainingPlanItem Data { get; private set; }

        public void Set(TrainingPlanItem planData)
        {
            Data = planData;
        }

        public void ShowWorkoutDetailScreen()
        {
            // Nothing opens until Set has supplied a plan.
            if (Data == null)
            {
                return;
            }

            var trainingPlanDetailScreen = UIScreen.CreateScreen<TrainingPlanDetailScreenBase, TrainingPlanDetailScreenDesktop,
                                                                 TrainingPlanDetailScreenDesktop, TrainingPlanDetailScreenDesktop>();
            trainingPlanDetailScreen.Set(Data);

            // The new detail screen is pushed onto the nearest ScreensController above this
            // object.
            GetComponentInParent<ScreensController>().Push(trainingPlanDetailScreen);
        }
    }
}
