/*
 * Workout types with fixed values; All is -1, below the 0–3 types.
 */
namespace Sydenor.Backend.Workout
{
	public enum WorkoutType
	{
		All = -1,
		Power = 0,
		PowerWeight = 1,
		FTP = 2,
		Slope = 3,
	}
}
