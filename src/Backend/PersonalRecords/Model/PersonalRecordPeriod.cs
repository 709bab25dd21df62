/*
 * Time span a personal record covers: all time or the last 30 days.
 */
namespace Sydenor.Backend.PersonalRecords.Model
{
    public enum PersonalRecordPeriod
    {
        AllTime,
        Days30
    }
}
