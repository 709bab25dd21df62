/*
 * Workout certification levels with fixed values 0 to 4.
 */
namespace Sydenor.Backend.Workout
{
	public enum WorkoutCertification
	{
		New = 0,
		Poor = 1,
		Verified = 2,
		Certified = 3,
		Premium = 4
	}
}
