/*
 * Maps a record's time range in days to a period: -1 means all time, 30 means the last 30 days,
 * and any other value, such as 7, throws ArgumentException.
 */
using System;

namespace Sydenor.Backend.PersonalRecords.Model
{
    public static class PersonalRecordPeriodExtension
    {
        public static PersonalRecordPeriod Parse(int durationInDays)
        {
            return durationInDays switch
                   {
                       -1 => PersonalRecordPeriod.AllTime,
                       30 => PersonalRecordPeriod.Days30,
                       _ => throw new ArgumentException($"Couldn't parse personal record period from duration of {durationInDays} days")
                   };
        }
    }
}
