/*
 * Supplies the energy record value from the rider's Work, converted from joules to kilojoules; for
 * example, 1,250,000 J gives 1,250.
 */
using Sydenor.Backend.Training.Riders;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.PersonalRecords.Analyzers
{
    public class PersonalRecordMostEnergyAnalyzer : PersonalRecordAnalyzer
    {
        protected override double AchievedValue(Activity.Model.ActivityData activity, IRealRider realRider)
        {
            return UnitConverter.ConvertEnergy(realRider.Work, Unit.Joule, Unit.Kilojoule);
        }
    }
}
