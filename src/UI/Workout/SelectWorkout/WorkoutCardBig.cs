/*
 * A large workout card that shows three detail tiles: duration, intensity profile and TSS. Set
 * with null marks the card as a placeholder and returns without touching the tiles. Otherwise it
 * fills each tile's title, footnote and content, and then hides the TSS tile.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Common.Cards;
using PeldaRia.Utils.Formatters;
using static Sydenor.Utils.Units;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutCardBig : CardBig
    {
        private WorkoutDetailLabelView workoutDurationView;
        private WorkoutDetailChartView workoutChartView;
        private WorkoutDetailLabelView workoutTssView;

        protected override void Initialize()
        {
            base.Initialize();

            workoutDurationView = this.AddInfoView<WorkoutDetailLabelView>(nameof(workoutDurationView));
            workoutChartView = this.AddInfoView<WorkoutDetailChartView>(nameof(workoutChartView));
            workoutTssView = this.AddInfoView<WorkoutDetailLabelView>(nameof(workoutTssView));
        }

        public void Set(WorkoutData workout)
        {
            // Placeholder state is set before the null check, so a null workout still flags the
            // card.
            IsPlaceholder = workout == null;

            if (workout == null)
            {
                return;
            }

            Set(workout.Name, workout.Description);

            workoutDurationView.SetTitles(I18n.Workout.Get("duration"), I18n.Workout.Get("withoutCooldownLabel"));
            workoutDurationView.SetContent(TimeFormatter.Format(workout.Duration, TimeFormat.Style1));

            workoutChartView.SetTitles(I18n.Workout.Get("profile"), CreateMinMaxLabel(workout.Intervals, workout.Type));
            workoutChartView.SetContent(workout);

            workoutTssView.SetTitles(I18n.Workout.Get("tss").ToUpper(), I18n.Workout.Get("trainingStressScore"));
            workoutTssView.SetContent(TssFormatter.Format(workout.Tss, UnitFormat.Style1));
            // The TSS tile is filled but then hidden.
            workoutTssView.Hidden = true;
        }

        private static string CreateMinMaxLabel(List<WorkoutIntervalData> intervalData, WorkoutType workoutType)
        {
            // The label spans the lowest to the highest interval PrimaryValue. Intervals with
            // values 100, 180 and 250 give "100 - 250" followed by the unit for the workout's
            // type.
            var min = intervalData.Min(id => id.PrimaryValue);
            var max = intervalData.Max(id => id.PrimaryValue);
            return $"{min} - {max} {UnitFormatter.FormatUnit(WorkoutHelper.GetUnitFormatter(workoutType).Unit)}";
        }
    }
}
