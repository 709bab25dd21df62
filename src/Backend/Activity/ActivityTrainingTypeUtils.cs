/*
 * Groups activity training types into race-like categories through plain switches, and any type
 * not listed gives false.
 */
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Activity
{
	public static class ActivityTrainingTypeUtils
	{
		public static bool IsRaceMode(ActivityTrainingType activityTrainingType)
		{
			switch(activityTrainingType)
			{
				case ActivityTrainingType.Race:
				case ActivityTrainingType.GroupRide:
				case ActivityTrainingType.InstantRide:
				case ActivityTrainingType.RouteTimeTrial:
					return true;
				default:
					return false;
			}
		}
		
		/// <summary>
		/// A narrower subset of IsRaceMode that leaves out GroupRide and InstantRide.
		/// </summary>
		public static bool IsRaceOrTimeTrialMode(ActivityTrainingType activityTrainingType)
		{
			switch(activityTrainingType)
			{
				case ActivityTrainingType.Race:
				case ActivityTrainingType.RouteTimeTrial:
					return true;
				default:
					return false;
			}
		}
	}
}
