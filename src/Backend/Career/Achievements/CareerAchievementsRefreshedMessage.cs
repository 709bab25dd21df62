/*
 * Bundles a user's refreshed achievement list with that user's id, storing the caller's list
 * reference as given without copying it.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Achievements
{
	public class CareerAchievementsRefreshedMessage
	{
		public List<CareerAchievementData> Achievements { get; }
		public int                         UserId       { get; }

		public CareerAchievementsRefreshedMessage(List<CareerAchievementData> achievements, int userId)
		{
			this.Achievements = achievements;
			this.UserId       = userId;
		}
	}
}
