/*
 * Maps each on-screen attribute to a number taken from the device set's current samples. Heart
 * rate and power can be turned into zones, a percentage of FTP or watts per kilogram using the
 * rider's profile. The single method reads a raw sample through GetSampleValueWithValidation,
 * which also fills the support flag, and then applies a profile-based conversion where the
 * attribute needs one. A NaN sample or a missing profile figure yields NaN; only a null profile
 * for a derived attribute or an unlisted attribute throws.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;

namespace Sydenor.UI.Device.Extensions
{
    public static class DeviceSetManagerExtension
    {
        public static double GetCurrentValue(this DeviceSetManager manager, UiSydenorAttribute attribute, UserData userData,
            out bool support)
        {
            // support starts false, so a path that never reads a sample still reports the
            // attribute as unsupported.
            support = false;

            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.HeartRate, out support);

                case UiSydenorAttribute.HeartRateZone:
                {
                    if (userData == null)
                        throw new ArgumentNullException($"userData should not be null for attribute");

                    double hr = manager.GetSampleValueWithValidation(SydenorAttribute.HeartRate, out support);
                    // A zone needs both a valid heart-rate reading and configured zones; if either
                    // is missing the result is NaN, while support keeps whatever the sample read
                    // reported.
                    if (double.IsNaN(hr) || userData.HrZones == null)
                        return double.NaN;

                    return userData.HrZones.GetZone(hr);
                }

                case UiSydenorAttribute.Cadence:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.Cadence, out support);

                case UiSydenorAttribute.Speed:
                    // Speed is not read from the device set here: it is always reported as
                    // unsupported, with NaN.
                    support = false;
                    return double.NaN;

                case UiSydenorAttribute.Power:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);

                case UiSydenorAttribute.PowerZone:
                {
                    if (userData == null)
                        throw new ArgumentNullException($"userData should not be null for attribute");

                    double power = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    if (double.IsNaN(power) || userData.PowerZones == null)
                        return double.NaN;

                    return userData.PowerZones.GetZone(power);
                }

                case UiSydenorAttribute.Ftp:
                {
                    if (userData == null)
                        throw new ArgumentNullException($"userData should not be null for attribute");

                    double power = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    // An FTP of zero or less yields NaN instead of dividing by it.
                    if (double.IsNaN(power) || userData.Ftp <= 0)
                        return double.NaN;

                    // Power as a percentage of FTP, e.g. 250 W with an FTP of 200 gives 125.
                    return power * 100 / userData.Ftp;
                }

                case UiSydenorAttribute.WKG:
                {
                    if (userData == null)
                        throw new ArgumentNullException($"userData should not be null for attribute");

                    double power = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    if (double.IsNaN(power) || userData.Weight <= 0)
                        return double.NaN;

                    // e.g. 300 W for a 75 kg rider gives 4.0.
                    return power / userData.Weight;
                }

                // Any attribute not handled above is rejected rather than given a default value.
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
    }
}
