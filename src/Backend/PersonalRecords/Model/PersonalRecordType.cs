/*
 * Kinds of personal record, including peak power over 1, 5 and 20 minutes.
 */
namespace Sydenor.Backend.PersonalRecords.Model
{
    public enum PersonalRecordType
    {
        LongestRide,
        BiggestClimb,
        MostEnergy,
        NewFtp,
        PeakPower1Min,
        PeakPower5Min,
        PeakPower20Min
    }
}
