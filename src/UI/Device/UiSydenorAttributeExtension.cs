/*
 * Converts backend sensor attributes to the smaller UI attribute set, and formats UI attribute
 * values and units for display through the shared Units and UnitFormatter helpers. ToUiAttribute
 * is the gate: only heart rate, cadence, speed and power map across, so callers that drop None
 * never reach the zone, Ftp, WKG or Distance branches from backend data. The three formatters each
 * handle a different subset of UI attributes, and any attribute outside that subset throws
 * ArgumentOutOfRangeException.
 */
using System;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.Backend;
using Sydenor.Utils;

namespace Sydenor.UI.Device
{
    public static class UiSydenorAttributeExtension
    {
        public static UiSydenorAttribute ToUiAttribute(this SydenorAttribute attribute)
        {
            switch (attribute)
            {
                // Any backend attribute other than the four listed below falls to default and
                // becomes None, which SelectedDeviceViewController filters out before showing
                // values.
                case SydenorAttribute.None:
                    return UiSydenorAttribute.None;
                case SydenorAttribute.HeartRate:
                    return UiSydenorAttribute.HeartRate;
                case SydenorAttribute.Cadence:
                    return UiSydenorAttribute.Cadence;
                case SydenorAttribute.Speed:
                    return UiSydenorAttribute.Speed;
                case SydenorAttribute.Power:
                    return UiSydenorAttribute.Power;
                default:
                    return UiSydenorAttribute.None;
            }
        }

        /// <summary>
        /// This returns value and unit as separate strings. None gives a two-element array of nulls
        /// rather than null, and WKG and Distance are not handled here and throw.
        /// </summary>
        public static string[] FormatAttributeParts(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.None:
                    return new string[2];
                case UiSydenorAttribute.HeartRate:
                    return Units.FormatHeartRateParts(value);
                case UiSydenorAttribute.Cadence:
                    return Units.FormatCadenceParts(value);
                case UiSydenorAttribute.Speed:
                    return Units.FormatSpeedParts(value, unitSystem);
                case UiSydenorAttribute.Power:
                    return Units.FormatPowerParts(value);
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    // Zone values are cast to int, which truncates, so 3.7 formats as zone 3.
                    return Units.FormatZoneParts((int)value);
                case UiSydenorAttribute.Ftp:
                    return Units.FormatFtpParts(value);
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        /// <summary>
        /// This is the only formatter that accepts WKG and Distance. Distance reuses the parts
        /// formatter and keeps just its first element.
        /// </summary>
        public static string FormatAttributeValue(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.None:
                    return null;
                case UiSydenorAttribute.HeartRate:
                    return Units.FormatHeartRateValue(value);
                case UiSydenorAttribute.Cadence:
                    return Units.FormatCadenceValue(value);
                case UiSydenorAttribute.Speed:
                    return Units.FormatSpeedValue(value, unitSystem);
                case UiSydenorAttribute.Power:
                    return Units.FormatPowerValue(value);
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    return Units.FormatZone((int)value);
                case UiSydenorAttribute.Ftp:
                    return Units.FormatFtpValue(value);
                case UiSydenorAttribute.WKG:
                    return Units.FormatWkgValue(value);
                case UiSydenorAttribute.Distance:
                    return Units.FormatDistanceParts(value, unitSystem)[0];
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        /// <summary>
        /// Speed picks kilometres or miles per hour from the unit system, zones use Unit.One and
        /// Ftp uses a percent. WKG and Distance throw here, so a caller using FormatAttributeValue
        /// for them needs another source for the unit.
        /// </summary>
        public static string FormatAttributeUnit(this UiSydenorAttribute attribute, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.None:
                    return null;
                case UiSydenorAttribute.HeartRate:
                    return UnitFormatter.FormatUnit(Unit.BeatsPerMinute);
                case UiSydenorAttribute.Cadence:
                    return UnitFormatter.FormatUnit(Unit.RevolutionsPerMinute);
                case UiSydenorAttribute.Speed:
                    return UnitFormatter.FormatUnit(unitSystem == UnitSystem.Metric ? Unit.KilometersPerHour : Unit.MilesPerHour);
                case UiSydenorAttribute.Power:
                    return UnitFormatter.FormatUnit(Unit.Watt);
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    return UnitFormatter.FormatUnit(Unit.One);
                case UiSydenorAttribute.Ftp:
                    return UnitFormatter.FormatUnit(Unit.Percent);
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
    }
}
