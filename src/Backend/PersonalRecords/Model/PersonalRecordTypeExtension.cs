/*
 * Maps a record's root id string to one of seven record types by exact, case-sensitive match, so
 * "Longest-Ride", null or any unknown id throws ArgumentException, which the manager catches and
 * treats as a record to skip.
 */
using System;

namespace Sydenor.Backend.PersonalRecords.Model
{
    public static class PersonalRecordTypeExtension
    {
        public static PersonalRecordType Parse(string rootId)
        {
            return rootId switch
                   {
                       "longest-ride" => PersonalRecordType.LongestRide,
                       "biggest-climb" => PersonalRecordType.BiggestClimb,
                       "most-energy" => PersonalRecordType.MostEnergy,
                       "new-ftp" => PersonalRecordType.NewFtp,
                       "1-minute-pp" => PersonalRecordType.PeakPower1Min,
                       "5-minutes-pp" => PersonalRecordType.PeakPower5Min,
                       "20-minutes-pp" => PersonalRecordType.PeakPower20Min,
                       _ => throw new ArgumentException($"Couldn't parse personal record rootId to record type {rootId}")
                   };
        }
    }
}
