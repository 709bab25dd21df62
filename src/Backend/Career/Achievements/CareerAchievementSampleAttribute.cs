/*
 * Sample attribute ids, numbered from 1001 to 1004.
 */
namespace Sydenor.Backend.Career.Achievements
{
    public enum CareerAchievementSampleAttribute
    {
        Distance = 1001,
        Time = 1002,
        Elevation = 1003,
        KCal = 1004
    }
}
