/*
 * Shows a training plan's progress in the shared workout detail info layout as a progress bar 8
 * high, passing the float value straight to the bar.
 */
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectWorkout;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.TrainingPlan
{
	public class ProgressDetailInfoView : WorkoutDetailInfoView<float, ProgressBar>
	{
		protected override int ContentHeight => 8;

		public override void SetContent(float progress)
		{
			content.Progress = progress;
		}

		protected override ProgressBar CreateContentView()
		{
			return Create<ProgressBar>(transform, "progress_bar");
		}
	}
}
