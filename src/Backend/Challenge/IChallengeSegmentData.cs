namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Something a challenge asks the member to ride: a route or a workout.
    /// </summary>
    public interface IChallengeSegmentData
    {
    }
}
