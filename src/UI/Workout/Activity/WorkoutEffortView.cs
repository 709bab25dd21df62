/*
 * Rounded panel that holds a titled workout effort chart. Set sizes the chart to the requested
 * panel size minus fixed insets, clamped at zero, generates it, and then sets the panel size.
 * LayoutChildren applies the same inset sizing and places the title at a fixed offset and the
 * chart at the inset origin.
 */
using System;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;
using Sydenor.Backend.Workout;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Activity
{
    public class WorkoutEffortView : UIView
    {
        public const int DefaultWidth = 1600;
        public const int DefaultHeight = 457;

        /// <summary>
        /// Padding between the panel edge and the chart; leftRight and topBottom are subtracted
        /// from the panel width and height to size the chart.
        /// </summary>
        private static readonly Insets ChartInsets = new Insets(32, 126, 48, 32);

        private UILabel titleLabel;
        private WorkoutEffortChart workoutEffortChart;

        /// <summary>
        /// Added in Initialize so the panel can act as a Selectable for UI navigation.
        /// </summary>
        public Selectable SelectableComponent { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16);

            titleLabel = Factories.LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.Workouts.Light;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            // Joins two localized strings with " / ", lowercasing the second.
            titleLabel.Text = I18n.Workout.Get("workoutProfile") + " / " + I18n.Workout.Get("effort").ToLower();
            titleLabel.TrimSize();
            // Replaces the trimmed height with a fixed 24 while keeping the trimmed width.
            titleLabel.Height = 24;

            workoutEffortChart = UIRect.Create<WorkoutEffortChart>(transform, "workoutEffortChart");

            SelectableComponent = this.AddComponent<Selectable>();
        }

        /// <summary>
        /// valueFunc goes straight to the chart's Generate and may be null. The chart is generated
        /// at the inset-reduced size before Size is set.
        /// </summary>
        public void Set(WorkoutData workout, WorkoutEffortPlotData effortData, float width, float height,
            Func<WorkoutIntervalData, float> valueFunc = null)
        {
            float chartWidth = width - ChartInsets.leftRight;

            // A panel narrower than the horizontal insets gives a zero-width chart instead of a
            // negative one; height is clamped the same way.
            if (chartWidth < 0)
            {
                chartWidth = 0;
            }

            float chartHeight = height - ChartInsets.topBottom;

            if (chartHeight < 0)
            {
                chartHeight = 0;
            }

            workoutEffortChart.Generate(workout, effortData, chartWidth, chartHeight, valueFunc);

            Size = new Vector2(width, height);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Position = new Vector2(24, 16);

            // Same clamped sizes as in Set, recomputed from the current Width and Height, so a
            // resize keeps the chart inside the insets.
            workoutEffortChart.Width = Mathf.Max(0, Width - ChartInsets.leftRight);
            workoutEffortChart.Height = Mathf.Max(0, Height - ChartInsets.topBottom);
            workoutEffortChart.Position = new Vector2(ChartInsets.left, ChartInsets.top);
        }
    }
}
