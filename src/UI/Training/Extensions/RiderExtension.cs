/*
 * Reads a rider's current value for a UI attribute and reports through support whether the rider
 * supports the underlying attribute. The RealRider overload handles the two zone attributes, which
 * need the user's zone tables, and sends the others to the three-argument overload. That overload
 * reads heart rate, cadence, speed and power directly, and derives percent of FTP and watts per
 * kilogram from power. Missing readings come back as NaN, while an unlisted attribute or a missing
 * zone table throws.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Device;

namespace Sydenor.UI.Training.Extensions
{
    public static class RiderExtension
    {
        public static double GetCurrentValue(
            this RealRider rider,
            UiSydenorAttribute attribute,
            UserData userData,
            out bool support)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                case UiSydenorAttribute.Cadence:
                case UiSydenorAttribute.Speed:
                case UiSydenorAttribute.Power:
                case UiSydenorAttribute.Ftp:
                case UiSydenorAttribute.WKG:
                    // These attributes need no user data, so userData is not used on this path.
                    return rider.GetCurrentValue(attribute, out support);
                case UiSydenorAttribute.HeartRateZone:
                    // A null userData or a null zone list ends in ArgumentNullException from
                    // GetZoneOrThrow.
                    return GetHeartRateZoneOrThrow(rider, userData, out support);
                case UiSydenorAttribute.PowerZone:
                    return GetPowerZoneOrThrow(rider, userData, out support);
                default:
                    // support is set to false before throwing for any attribute the switch doesn't
                    // list.
                    support = false;
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        public static double GetCurrentValue(
            this SydenorRider rider,
            UiSydenorAttribute attribute,
            out bool support)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                {
                    support = rider.SupportAttribute(SydenorAttribute.HeartRate);
                    return rider.GetCurrentValue(SydenorAttribute.HeartRate);
                }
                case UiSydenorAttribute.Cadence:
                {
                    support = rider.SupportAttribute(SydenorAttribute.Cadence);
                    return rider.GetCurrentValue(SydenorAttribute.Cadence);
                }
                case UiSydenorAttribute.Speed:
                {
                    support = rider.SupportAttribute(SydenorAttribute.Speed);
                    return rider.GetCurrentValue(SydenorAttribute.Speed);
                }
                case UiSydenorAttribute.Power:
                {
                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    return rider.GetCurrentValue(SydenorAttribute.Power);
                }
                case UiSydenorAttribute.Ftp: // %
                {
                    // Percent of FTP: 250 W against an FTP of 200 gives 100 * 250 / 200 = 125.
                    // support follows power because the value is derived from it.
                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    var power = rider.GetCurrentValue(SydenorAttribute.Power);
                    // A missing power reading or a non-positive FTP returns NaN instead of
                    // dividing, though support is still reported.
                    if (double.IsNaN(power) || rider.Ftp <= 0)
                    {
                        return double.NaN;
                    }

                    return 100.0 * power / rider.Ftp;
                }
                case UiSydenorAttribute.WKG:
                {
                    // Watts per kilogram: 300 W at 75 kg gives 4. A non-positive weight or a
                    // missing power reading gives NaN.
                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    var power = rider.GetCurrentValue(SydenorAttribute.Power);
                    if (double.IsNaN(power) || rider.Weight <= 0)
                    {
                        return double.NaN;
                    }
                    return power / rider.Weight;
                }
                // Zones need user data that this overload doesn't take, so here they always read
                // as unsupported NaN. The RealRider overload computes them.
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    support = false;
                    return double.NaN;
                default:
                    support = false;
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        /// <summary>
        /// Binds the heart-rate zone table and the heart-rate reading. The ?. turns a null userData
        /// into a null table, which GetZoneOrThrow rejects.
        /// </summary>
        private static double GetHeartRateZoneOrThrow(
            SydenorRider rider,
            UserData userData,
            out bool support)
        {
            return GetZoneOrThrow(
                rider,
                UiSydenorAttribute.HeartRateZone,
                SydenorAttribute.HeartRate,
                userData?.HrZones,
                out support
            );
        }

        private static double GetPowerZoneOrThrow(
            SydenorRider rider,
            UserData userData,
            out bool support)
        {
            return GetZoneOrThrow(
                rider,
                UiSydenorAttribute.PowerZone,
                SydenorAttribute.Power,
                userData?.PowerZones,
                out support
            );
        }

        /// <summary>
        /// The null check on zones runs before the rider is read, so a missing table throws even
        /// when there is no reading. A NaN reading returns NaN without using the table; otherwise
        /// the reading is mapped through UserDataExtension.GetZone.
        /// </summary>
        private static double GetZoneOrThrow(
            SydenorRider rider,
            UiSydenorAttribute zoneAttribute,
            SydenorAttribute attribute,
            IReadOnlyList<UserZoneData> zones,
            out bool support
        )
        {
            if (zones == null)
            {
                throw new ArgumentNullException(nameof(zones), $"{nameof(zones)} should not be null for {zoneAttribute}");
            }
            support = rider.SupportAttribute(attribute);
            var value = rider.GetCurrentValue(attribute);
            if (double.IsNaN(value))
            {
                return double.NaN;
            }
            return UserDataExtension.GetZone(zones, value);
        }
    }
}
