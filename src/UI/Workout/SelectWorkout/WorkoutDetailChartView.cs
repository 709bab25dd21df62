/*
 * A detail tile whose content is a small workout plot; SetContent redraws the plot for a workout
 * at ContentWidth by the default 24 height.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Common.Cards;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutDetailChartView : WorkoutDetailInfoView<WorkoutData, WorkoutPlotSmall>
    {
        protected override WorkoutPlotSmall CreateContentView()
        {
            return UIRect.Create<WorkoutPlotSmall>(transform);
        }

        public override void SetContent(WorkoutData workout)
        {
            content.Generate(workout, (int)ContentWidth, ContentHeight);
        }
    }
}
