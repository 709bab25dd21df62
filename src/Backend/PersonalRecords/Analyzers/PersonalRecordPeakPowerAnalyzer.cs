/*
 * Supplies a peak-power value from realRider.GetPeakPower for the Interval fixed at construction,
 * so each tracked duration needs its own analyzer instance.
 */
using System;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.PersonalRecords.Analyzers
{
    public class PersonalRecordPeakPowerAnalyzer : PersonalRecordAnalyzer
    {
        private TimeSpan Interval { get; }

        public PersonalRecordPeakPowerAnalyzer(TimeSpan interval)
        {
            Interval = interval;
        }

        protected override double AchievedValue(ActivityData activity, IRealRider realRider)
        {
            return realRider.GetPeakPower(Interval);
        }
    }
}
