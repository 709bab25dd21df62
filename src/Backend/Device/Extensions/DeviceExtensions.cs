/*
 * Helpers over devices and SydenorAttribute: a one-line dump of a device's current samples, the
 * value each attribute takes when there is no reading, and a fixed sort rank per attribute.
 */
using System;
using System.Linq;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Extensions {
    public static class DeviceExtensions {
        public static string SamplesToString(this BaseDevice device) {
            // Produces text such as "Power: 250, Cadence: 90", in the order of CurrentValues.
            return string.Join(", ", device.CurrentValues.Select(x => $"{x.Type.ToString()}: {x.Value}"));
        }
        
        /// <summary>
        /// Power balance defaults to 50 while the other listed attributes default to 0. Any
        /// attribute not listed throws, so a new attribute has to be added here.
        /// </summary>
        public static double DefaultValue(this SydenorAttribute attribute) {
            switch (attribute) {
                case SydenorAttribute.Power:
                case SydenorAttribute.Cadence:
                case SydenorAttribute.HeartRate:
                case SydenorAttribute.Speed:
                    return 0;
                case SydenorAttribute.PowerBalance:
                    return 50;
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        // Catched from old SydenorAttribute enum
        // This numbers will be used as order for following function
        public static int Order(this SydenorAttribute attribute) {
            // Ranks step by ten in list order, and any unlisted attribute sorts last at 100.
            switch (attribute) {
                case SydenorAttribute.Power: return 10;
                case SydenorAttribute.Cadence: return 20;
                case SydenorAttribute.HeartRate: return 30;
                case SydenorAttribute.PowerBalance: return 40;
                case SydenorAttribute.Speed: return 50;
                default: return 100;
            }
        }
    }
}
