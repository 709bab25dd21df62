/*
 * Feeds the sibling EffortView each frame from the rider's power samples, for every workout type
 * except Slope. It recomputes only when the sample buffer's count has changed. Each new average is
 * converted into workout units and compared with the rider's target, and the interval colour comes
 * from the original target value.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Workout;
using Sydenor.Utils;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Workout.Training
{
	public class EffortViewController : ViewController
	{
		#region Constants

		/// <summary>
		/// The moving average covers this many of the most recent samples.
		/// </summary>
		private const int MovingAverageBufferSize = 3;

		#endregion

		#region Properties

		public WorkoutRider SydenorRider { get; set; }
		private List<double> PowerSamplesBuffer => SydenorRider?.GetSamplesBuffer(SydenorAttribute.Power)?.Samples;

		private EffortView effortView;

		/// <summary>
		/// powerValuesAveragedCount records the buffer size at the last averaging, so unchanged
		/// buffers are skipped.
		/// </summary>
		private double currentAverage;
		private int powerValuesAveragedCount;

		#endregion

		#region Init

		protected override void Awake()
		{
			base.Awake();
			effortView = GetComponent<EffortView>();
		}

		#endregion
		
		#region UnityEvents

		protected void Update()
		{
			if (SydenorRider == null)
			{
				return;
			}

			if (SydenorRider.Workout.Type == WorkoutType.Slope)
			{
				return;
			}

			if (TryUpdateAverage())
			{
				UpdateEffort();
			}
		}

		#endregion

		#region Private

		private bool TryUpdateAverage()
		{
			// If no samples have arrived since the last frame, the average and view are left
			// untouched.
			if (PowerSamplesBuffer.Count == this.powerValuesAveragedCount)
			{
				return false;
			}
			
			var lastSamples = ListUtils.GetLast(PowerSamplesBuffer, MovingAverageBufferSize);
			var sum = 0.0;
			foreach (var d in lastSamples)
			{
				// A NaN sample adds 0 but still counts in the divisor: 200, NaN, 220 gives 420 / 3
				// = 140.
				sum += double.IsNaN(d) ? 0 : d;
			}

			currentAverage = lastSamples.Length == 0 ? 0 : sum / lastSamples.Length;

			powerValuesAveragedCount = PowerSamplesBuffer.Count;
			return true;
		}

		private void UpdateEffort()
		{
			// The view compares this converted value with TargetValue, so both are in workout
			// units, not raw watts.
			var newValue = (float)WorkoutHelper.ConvertWattsToWorkoutUnits(currentAverage, SydenorRider.Workout.Type, SydenorRider.Weight, SydenorRider.Ftp);
			effortView.UpdateEffort((float)SydenorRider.TargetValue, newValue);
			ColorEffortView();
		}

		#endregion

		#region Colors

		private void ColorEffortView()
		{
			// The colour is chosen from TargetValueOrig, not from TargetValue as used above.
			var color = WorkoutHelper.GetIntervalColor((float)SydenorRider.TargetValueOrig, SydenorRider.Workout.Type);
			effortView.SetCurrentIntervalColor(color);
		}
		#endregion
	}
}
