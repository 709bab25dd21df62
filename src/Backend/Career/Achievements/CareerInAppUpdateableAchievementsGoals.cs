/*
 * Goal kinds whose names give the unit, with Unknown as zero.
 */
namespace Sydenor.Backend.Career.Achievements
{
    public enum CareerInAppUpdateableAchievementsGoals
    {
        Unknown = 0,
        DistanceInMeters = 1,
        ElevationInMeters = 2,
        MovingTimeInSeconds = 3,
        KCalBurned = 4
    }
}
