/*
 * Shows one past effort of a workout as a rounded card 72 high, with label and value pairs for
 * date, time span, IF and duration, plus a TSS pair that stays hidden. Initialize builds the
 * labels once. Set fills the values from a WorkoutEffortData in local time and flags a relayout.
 * LayoutChildren trims each label to its text and places the pairs: date, time and IF at fixed x
 * offsets, and duration laid out against the right side. SelectableComponent lets the detail
 * screen add the card to its navigation graph.
 */
using System;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using static Sydenor.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.WorkoutDetail
{
	public class WorkoutEffortView : UIView
	{
		private const int ViewHeight = 72;

		public Selectable SelectableComponent { get; private set; }

		private UILabel dateLabel;
		private UILabel dateValueLabel;
		private UILabel timeLabel;
		private UILabel timeValueLabel;
		private UILabel durationLabel;
		private UILabel durationValueLabel;
		private UILabel tssLabel;
		private UILabel tssValueLabel;
		private UILabel ifLabel;
		private UILabel ifValueLabel;

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Workouts.Surface;
			SetCornerRadius(16);
			Height = ViewHeight;

			dateLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			dateLabel.name = "dateLabel";
			dateLabel.Color = Colors.Workouts.Light;
			dateLabel.Text = I18n.Workout.Get("date");

			dateValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			dateValueLabel.name = "dateValueLabel";
			dateValueLabel.Color = Colors.Workouts.White;

			timeLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			timeLabel.name = "timeLabel";
			timeLabel.Color = Colors.Workouts.Light;
			timeLabel.Text = I18n.Workout.Get("time");

			timeValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			timeValueLabel.name = "timeValueLabel";
			timeValueLabel.Color = Colors.Workouts.White;

			tssLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			tssLabel.name = "tssLabel";
			tssLabel.Color = Colors.Workouts.Light;
			tssLabel.Text = I18n.Workout.Get("tss").ToUpper();
			tssValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			tssValueLabel.name = "tssValueLabel";
			tssValueLabel.Color = Colors.Workouts.White;
			// read-only for now, and not present in all API responses; hide
			tssLabel.Hidden = true;
			tssValueLabel.Hidden = true;

			ifLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			ifLabel.name = "ifLabel";
			ifLabel.Color = Colors.Workouts.Light;
			ifLabel.Text = I18n.Workout.Get("if").ToUpper();
			ifValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			ifValueLabel.name = "ifValueLabel";
			ifValueLabel.Color = Colors.Workouts.White;
			
			durationLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			durationLabel.name = "durationLabel";
			durationLabel.Color = Colors.Workouts.Light;
			durationLabel.Text = I18n.Workout.Get("duration");
			durationValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			durationValueLabel.name = "durationValueLabel";
			durationValueLabel.Color = Colors.Workouts.White;

			SelectableComponent = AddComponent<Selectable>();
		}

		public void Set(WorkoutEffortData effort)
		{
			// Both the date and the start time are converted to local time before display.
			dateValueLabel.Text = effort.Date.ToLocalTime().ToShortDateString();
			TimeSpan startTimeSpan = effort.Date.ToLocalTime().TimeOfDay;
			// The end time is the start plus the duration as a TimeSpan, so it is not wrapped at
			// midnight. For example, a start of 23:30 with 1 hour gives 24.5 hours, which reaches
			// the formatter as 88200 seconds.
			TimeSpan endTimeSpan = startTimeSpan.Add(effort.Duration);
			timeValueLabel.Text = TimeFormatter.Format(startTimeSpan.TotalSeconds, TimeFormat.Style6) + " - " + TimeFormatter.Format(endTimeSpan.TotalSeconds, TimeFormat.Style6);
			// NaN values show as a dash instead of a formatted number. This also applies to the
			// hidden TSS value.
			tssValueLabel.Text = float.IsNaN(effort.Tss) ? "-" : TssFormatter.Format(effort.Tss, UnitFormat.Style1);
			// IF has two decimals in the current culture, so 0.8 shows as 0.80.
			ifValueLabel.Text = float.IsNaN(effort.If) ? "-" : effort.If.ToString("0.00");
			durationValueLabel.Text = TimeFormatter.Format(effort.Duration.TotalSeconds, TimeFormat.Style1);

			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Labels are trimmed on every layout pass, so their sizes match the text set in Set
			// before any position is applied.
			dateLabel.TrimSize();
			dateValueLabel.TrimSize();
			timeLabel.TrimSize();
			timeValueLabel.TrimSize();
			tssLabel.TrimSize();
			tssValueLabel.TrimSize();
			ifLabel.TrimSize();
			ifValueLabel.TrimSize();
			durationLabel.TrimSize();
			durationValueLabel.TrimSize();

			// Date, time and IF sit at x 24, 163 and 355, with titles at y 16 and values at y 32.
			// The hidden TSS labels are never positioned.
			dateLabel.Position = new Vector2(24, 16);
			dateValueLabel.Position = new Vector2(24, 32);

			timeLabel.Position = new Vector2(163, 16);
			timeValueLabel.Position = new Vector2(163, 32);

			ifLabel.Position = new Vector2(355, 16);
			ifValueLabel.Position = new Vector2(355, 32);

			// Duration is placed through Layout with a right inset of 24, instead of a fixed x
			// like the other columns.
			durationLabel.Layout(1, 0, 1, 0, 0, 16, right: 24);
			durationValueLabel.Layout(1, 0, 1, 0, 0, 32, right: 24);
		}
	}
}
