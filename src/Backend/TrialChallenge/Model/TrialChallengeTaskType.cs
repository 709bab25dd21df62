/*
 * Kinds of trial challenge task: route, workout or time trial.
 */
namespace Sydenor.Backend.TrialChallenge.Model
{
	public enum TrialChallengeTaskType
	{
		RideRoute,
		DoWorkout,
		RideTimeTrial
	}
}
