/*
 * Converts achievement goal enum values to and from their camelCase string names with two switch
 * expressions that mirror each other. For the four named goals, converting to a string and back
 * gives the original value, while Unknown and any other value become "unknown", which maps back to
 * Unknown.
 */
namespace Sydenor.Backend.Career.Achievements
{
	public static class CareerAchievementGoalNamesExtension
	{
		public static string ConvertToString(this CareerInAppUpdateableAchievementsGoals thiz)
		{
			// Unlisted values, including Unknown and integers cast to the enum, give "unknown"
			// instead of throwing.
			return thiz switch
				   {
					   CareerInAppUpdateableAchievementsGoals.DistanceInMeters      => "distanceInMeters",
					   CareerInAppUpdateableAchievementsGoals.ElevationInMeters     => "elevationInMeters",
					   CareerInAppUpdateableAchievementsGoals.KCalBurned            => "kilocaloriesBurned",
					   CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds   => "movingTimeInSeconds",
					   _                                                            => "unknown",
				   };
		}

		public static CareerInAppUpdateableAchievementsGoals ToAchievementGoalName(this string name)
		{
			// Matching is exact and case-sensitive, so "DistanceInMeters" or null yields Unknown.
			return name switch
				   {
					   "distanceInMeters"    => CareerInAppUpdateableAchievementsGoals.DistanceInMeters,
					   "elevationInMeters"   => CareerInAppUpdateableAchievementsGoals.ElevationInMeters,
					   "kilocaloriesBurned"  => CareerInAppUpdateableAchievementsGoals.KCalBurned,
					   "movingTimeInSeconds" => CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds,
					   _                     => CareerInAppUpdateableAchievementsGoals.Unknown,
				   };
		}
	}
}
