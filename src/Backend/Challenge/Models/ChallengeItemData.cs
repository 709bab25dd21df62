/*
 * Challenge statuses and segment types, with implicit values starting at zero.
 */
namespace Sydenor.Backend.Challenge.Models
{
    public enum ChallengeStatus
    {
        Planned,
        Actual,
        Finished
    }

    public enum ChallengeSegmentType
    {
        Route,
        Workout
    }
}
