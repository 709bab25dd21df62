/*
 * Turns personal record values into display strings by picking a formatter from the record type,
 * and turns record periods into fixed labels.
 */
using System;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common
{
    public static class PersonalRecordsHelper
    {
        public static string FormatQuantity(double value, PersonalRecordType type, UnitSystem unitSystem)
        {
            // Climb and distance follow the chosen unit system; the power records ignore it.
            // MostEnergy values are taken as kilojoules and converted to joules before
            // FormatEnergy. A type outside these seven throws.
            return type switch
            {
                PersonalRecordType.BiggestClimb => Units.FormatClimb(value, unitSystem),
                PersonalRecordType.NewFtp => Units.FormatPower(value),
                PersonalRecordType.MostEnergy => Units.FormatEnergy(UnitConverter.ConvertEnergy(value, Unit.Kilojoule, Unit.Joule)),
                PersonalRecordType.LongestRide => Units.FormatDistance(value, unitSystem),
                PersonalRecordType.PeakPower1Min => Units.FormatPower(value),
                PersonalRecordType.PeakPower5Min => Units.FormatPower(value),
                PersonalRecordType.PeakPower20Min => Units.FormatPower(value),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public static string FormatPeriodType(PersonalRecordPeriod type)
        {

            // Only the two listed periods have labels; any other value throws.
            return type switch
            {
                PersonalRecordPeriod.AllTime => "ALL-TIME",
                PersonalRecordPeriod.Days30 => "LAST 30 DAYS",
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
