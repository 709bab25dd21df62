/*
 * Adapts how many AR models may be shown to the measured frame rate. Update polls the shared FPS
 * counter about once a second, and Test compares the reading with thresholds taken from the screen
 * refresh rate. A high rate lifts VisibleModelsLimit by one, and a low rate drops it by one or
 * two. Start and every change publish the limit on the event aggregator. OnDestroy publishes a
 * default message whose count is -1.
 */
using Caliburn.Micro;
using Sydenor.UI.AR;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.Training.Quality
{
	public class DynamicQualityAdaptation : MonoBehaviour
	{

		// ********
		// PRIVATE 
		// ********

		// *** Constants ***

		private const float CheckFrequency = 1f; //seconds


		// *** Properties ***

		IEventAggregator messenger;

		/// <summary>
		/// Starts true, so the first check after start is ignored. Test sets it again after each
		/// shift attempt, even one that changed nothing, so the next reading can reflect the new
		/// load.
		/// </summary>
		private bool skipNextEvaluation = true;

		float upShiftRate, downShiftRate, downShiftRateDouble;
		float lastTimeEvaluation;

		FpsCounter counter;
		TrainingARController arController;

		// *** Methods ***

		private void Awake()
		{
			messenger = IoC.Get<IEventAggregator>();
		}

		private void Start()
		{
			// At 60 Hz the thresholds are 57, 36 and 21 fps.
			upShiftRate = Screen.currentResolution.refreshRate * 0.95f;
			downShiftRate = Screen.currentResolution.refreshRate * 0.6f;
			downShiftRateDouble = Screen.currentResolution.refreshRate * 0.35f;

			counter = FpsCounter.SharedInstance;

			NotifyChanges();
		}

		private void OnDestroy()
		{
			// send 'reset' before this component gets destroyed
			messenger.PublishOnUIThread(new DynamicQualityChangedMessage());
		}

		public void SetArController(TrainingARController arController)
		{
			this.arController = arController;
		}

		void Update()
		{
			if (Time.time - lastTimeEvaluation > CheckFrequency)
			{
				lastTimeEvaluation = Time.time;
				Test(counter.Fps);
			}
		}

		private void Test(double fps)
		{
			if (skipNextEvaluation)
			{
				skipNextEvaluation = false;
				return;
			}

			if (fps > upShiftRate)
			{
				ImproveQuality();
				skipNextEvaluation = true;
				return;
			}

			if (fps < downShiftRate)
			{
				ReduceQuality();

				if (fps < downShiftRateDouble)
					ReduceQuality();
				
				skipNextEvaluation = true;
			}
		}

		private void ImproveQuality()
		{
			bool atLeastOneChange = false;
			// Raises the limit only while it is below 100 and every allowed model is actually
			// visible.
			if (arController != null && arController.VisibleModelsLimit < 100 &&
				arController.VisibleModels == arController.VisibleModelsLimit)
			{
				arController.VisibleModelsLimit += 1;
				atLeastOneChange = true;
			}

			if (atLeastOneChange)
				NotifyChanges();
		}

		private void ReduceQuality()
		{
			bool atLeastOneChange = false;
			// The limit never drops below 20; at that floor ReduceQuality publishes nothing.
			if (arController != null && arController.VisibleModelsLimit > 20)
			{
				arController.VisibleModelsLimit -= 1;
				atLeastOneChange = true;
			}

			if (atLeastOneChange)
				NotifyChanges();
		}

		private void NotifyChanges()
		{
			var message = new DynamicQualityChangedMessage
			{
				VisibleModelCount = (arController != null) ? arController.VisibleModelsLimit : 0
			};

			messenger.PublishOnUIThread(message);
		}
	}

	public class DynamicQualityChangedMessage
	{
		/// <summary>
		/// -1 => no change
		/// </summary>
		public int VisibleModelCount { get; set; } = -1;
	}
}
