/*
 * Supplies the climb record value, the activity's elevation gain in metres, which the base
 * analyzer compares with the stored record.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.PersonalRecords.Analyzers
{
    public class PersonalRecordBiggestClimbAnalyzer : PersonalRecordAnalyzer
    {
        protected override double AchievedValue(ActivityData activity, IRealRider realRider)
        {
            return activity.ElevationGainInMetres;
        }
    }
}
