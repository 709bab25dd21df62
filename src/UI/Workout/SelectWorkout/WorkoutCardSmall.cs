/*
 * A compact workout card: a truncated title, duration and TSS label pairs, and a small profile
 * plot at the bottom. Set with null only flags a placeholder and keeps the previous content.
 * Otherwise it writes the texts, renders the plot and requests a layout pass so labels are
 * re-trimmed to the new text. Content uses a 24-unit margin on the left and the sides.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Common.Cards;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using static Sydenor.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutCardSmall : CardSmall
    {
        private UILabel titleLabel;
        private UILabel durationLabel;
        private UILabel durationValueLabel;
        private UILabel tssLabel;
        private UILabel tssValueLabel;

        private WorkoutPlotSmall plot;

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.BarlowCondensed500);
            titleLabel.name = nameof(titleLabel);
            titleLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            titleLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            titleLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            // Wrapping with truncation lets a long name use the 30-high title box and then cut
            // off.
            titleLabel.EnableWordWrapping = true;
            titleLabel.Color = Colors.Workouts.White;

            durationLabel = LabelFactory.Create(transform, I18n.Workout.Get("duration"), 14, Fonts.Workouts.Roboto400);
            durationLabel.name = nameof(durationLabel);
            durationLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            durationLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            durationLabel.Color = Colors.Workouts.Light;

            tssLabel = LabelFactory.Create(transform, I18n.Other.Get("activityDetailTSSLabel"), 14, Fonts.Workouts.Roboto400);
            tssLabel.name = nameof(tssLabel);
            tssLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            tssLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            tssLabel.Color = Colors.Workouts.Light;

            durationValueLabel = LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto700);
            durationValueLabel.name = nameof(durationValueLabel);
            durationValueLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            durationValueLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            durationValueLabel.Color = Colors.Workouts.White;

            tssValueLabel = LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto700);
            tssValueLabel.name = nameof(tssValueLabel);
            tssValueLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            tssValueLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            tssValueLabel.Color = Colors.Workouts.White;

            // The TSS pair is created, filled and positioned but never shown.
            tssLabel.Hidden = true;
            tssValueLabel.Hidden = true;

            plot = UIRect.Create<WorkoutPlotSmall>(transform, nameof(plot));
            // The width leaves 24 on each side; it is set again in layout in case the card's width
            // changes.
            plot.Size = new Vector2(Width - 48, 32);
        }

        public void Set(WorkoutData workout)
        {
            IsPlaceholder = workout == null;

            if (workout == null)
            {
                return;
            }

            titleLabel.Text = workout.Name;
            durationValueLabel.Text = TimeFormatter.Format(workout.Duration, TimeFormat.Style1);
            tssValueLabel.Text = TssFormatter.Format(workout.Tss, UnitFormat.Style1);

            // The plot is rendered at its current pixel size, so it should have its final width
            // before Set is called.
            plot.Generate(workout, (int)plot.Width, (int)plot.Height);

            // Asks for a new layout so the value labels are trimmed to their new text.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Size = new Vector2(Width - 48, 30);
            titleLabel.Position = new Vector2(24, 24);

            durationLabel.TrimSize();
            // Captions sit at y 64 and values at y 84, with the duration column at x 24 and the
            // TSS column at x 113.
            durationLabel.Position = new Vector2(24, 64);

            durationValueLabel.TrimSize();
            durationValueLabel.Position = new Vector2(24, 84);

            tssLabel.TrimSize();
            tssLabel.Position = new Vector2(113, 64);

            tssValueLabel.TrimSize();
            tssValueLabel.Position = new Vector2(113, 84);

            plot.Width = Width - 48;
            // The plot is centred horizontally, with 24 as the last offset argument.
            plot.Layout(.5f, 1, .5f, 1, 0, 0, 0, 24);
        }
    }
}
