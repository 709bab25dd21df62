/*
 * Detail-info view that shows a career-point count in a CareerPointsView. After each update it
 * trims that view to fit the new number.
 */
using PeldaRia.UI;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectWorkout;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity
{
    public class CareerPointsGainView : WorkoutDetailInfoView<int, CareerPointsView>
    {
        protected override CareerPointsView CreateContentView()
        {
            return UIRect.Create<CareerPointsView>(transform);
        }

        public override void SetContent(int careerPoints)
        {
            content.Set(careerPoints);
            content.TrimSize();
        }

        /// <summary>
        /// Same as the int overload, but also tints the points with the given color before
        /// trimming.
        /// </summary>
        public void SetContent(int careerPoints, Color color)
        {
            content.Set(careerPoints);
            content.SetColor(color);
            content.TrimSize();
        }
    }
}
