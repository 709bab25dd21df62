namespace Sydenor.Backend.Career.Achievements
{
	/// <summary>
	/// Carries an achievement completed in a session.
	/// </summary>
	public class CareerAchievementCompletedMessage
	{
		public CareerAchievementData Achievement { get; }
		
		public CareerAchievementCompletedMessage(CareerAchievementData achievement)
		{
			Achievement = achievement;
		}
	}
}
