/*
 * Shows a workout chart in a rounded panel below a fixed title, with the chart inset from the
 * panel edges by ChartInsets. Set generates the chart for the given size minus the insets and then
 * resizes the panel. LayoutChildren keeps the title at the top left and refits the chart to the
 * current size.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;

namespace Sydenor.UI.Workout.WorkoutDetail
{
	public class WorkoutProfileView : UIView
	{
		public const int DefaultWidth = 1600;
		public const int DefaultHeight = 457;

		private static readonly Insets ChartInsets = new Insets(32, 126, 48, 32);

		public Selectable SelectableComponent { get; private set; }

		private UILabel titleLabel;
		private WorkoutChart workoutChart;

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Workouts.Surface;
			SetCornerRadius(16);

			titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			titleLabel.name = "titleLabel";
			titleLabel.Color = Colors.Workouts.Light;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			titleLabel.Text = I18n.Workout.Get("workoutProfile");
			titleLabel.TrimSize();
			titleLabel.Height = 24;

			workoutChart = Create<WorkoutChart>(transform, "workoutChart");

			SelectableComponent = AddComponent<Selectable>();
		}

		public void Set(WorkoutData workout, float width, float height, Func<WorkoutIntervalData, float> valueFunc = null)
		{
			// Sizes smaller than the insets clamp to zero, so the chart is never generated with a
			// negative size.
			float contentWidth = width - ChartInsets.leftRight;
			if (contentWidth < 0) contentWidth = 0;
			float contentHeight = height - ChartInsets.topBottom;
			if (contentHeight < 0) contentHeight = 0;

			// The chart is generated from the passed width and height before the panel is resized.
			// LayoutChildren later applies the same inset rule to the panel's actual size.
			workoutChart.Generate(workout, contentWidth, contentHeight, valueFunc);
			Size = new Vector2(width, height);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.Position = new Vector2(24, 16);
			
			// Mathf.Max mirrors the clamping in Set, so a panel smaller than the insets gives the
			// chart a zero size.
			workoutChart.Width = Mathf.Max(0, Width - ChartInsets.leftRight);
			workoutChart.Height = Mathf.Max(0, Height - ChartInsets.topBottom);
			workoutChart.Position = new Vector2(ChartInsets.left, ChartInsets.top);
		}
	}
}
