/*
 * Supplies the longest-ride value, the activity's travelled distance in metres, which the base
 * analyzer compares with the stored record.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.PersonalRecords.Analyzers
{
    public class PersonalRecordLongestRideAnalyzer : PersonalRecordAnalyzer
    {
        protected override double AchievedValue(ActivityData activity, IRealRider realRider)
        {
            return activity.TraveledDistanceInMetres;
        }
    }
}
