/*
 * Supplies the FTP record value from CareerInfo.CareerFtp. If CareerInfo is null, this throws and
 * the base analyzer reports no record.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.PersonalRecords.Analyzers
{
    public class PersonalRecordNewFtpAnalyzer : PersonalRecordAnalyzer
    {
        protected override double AchievedValue(ActivityData activity, IRealRider realRider)
        {
            return activity.CareerInfo.CareerFtp;
        }
    }
}
