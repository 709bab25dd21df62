/*
 * Reads current samples from a DeviceSetManager's device set, publishes the names of the connected
 * source devices as crash report metadata, and maps a source type to its device. Each lookup
 * tolerates a missing DeviceSet or BikeDeviceSet through null propagation, so it yields null, NaN
 * or "NO" instead of throwing.
 */
using System;
using System.Linq;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Extensions {
    public static class DeviceSetManagerExtension {

        /// <summary>
        /// support only says whether a sample exists. NaN comes back both when there is none and
        /// when the sample exists but fails IsValid, so callers tell these apart through support.
        /// </summary>
        public static double GetSampleValueWithValidation(this DeviceSetManager manager, SydenorAttribute attribute, out bool support) {
            var sample = manager.DeviceSet?.CurrentValue(attribute);
            
            support = sample != null;
            if (support && sample != null && sample.IsValid()) {
                return sample.Value;
            }
            
            return double.NaN;
        }

        public static Training.Sample.TrainingSample GetSample(this DeviceSetManager manager, SydenorAttribute attribute) {
            return manager.DeviceSet?.CurrentValue(attribute);
        }

        /// <summary>
        /// The sources are materialized once. A null source or an empty list gives "NO"; otherwise
        /// the names are joined with no spaces, e.g. "A,B".
        /// </summary>
        private static string GetDevicesString(ISourceDevice devices) {
            var sourceDevices = devices?.SourceDevices?.ToArray();
            if (sourceDevices == null || sourceDevices.Length == 0)
                return "NO";

            return string.Join(",", sourceDevices.Select(device  => device.Name));
        }

        /// <summary>
        /// Rewrites all four metadata keys on each call. Heart rate and cadence come from
        /// DeviceSet, while power and trainer come from BikeDeviceSet.
        /// </summary>
        public static void UpdateCrashReports(this DeviceSetManager manager) {
            manager.LoggingManager.SetUserMetadata("heart", GetDevicesString(manager.DeviceSet?.GetSource(DeviceSourceType.HeartRate)));
            manager.LoggingManager.SetUserMetadata("cycling-cadence", GetDevicesString(manager.DeviceSet?.GetSource(DeviceSourceType.CyclingCadence)));
            manager.LoggingManager.SetUserMetadata("cycling-power", GetDevicesString(manager.BikeDeviceSet?.PowerSource));
            manager.LoggingManager.SetUserMetadata("cycling-trainer", GetDevicesString(manager.BikeDeviceSet?.ResistanceController?.Device));
        }
        
        /// <summary>
        /// Running power and running controllable return null without consulting the set. Values
        /// that are not listed throw ArgumentOutOfRangeException.
        /// </summary>
        public static AbstractDevice GetDevice(this DeviceSetManager manager, DeviceSourceType type) {
            switch (type) {
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.CyclingSpeedToPower:
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningSpeed:
                case DeviceSourceType.RunningCadence:
                    return manager.DeviceSet?.GetSource(type);

                case DeviceSourceType.RunningPower:
                case DeviceSourceType.RunningControllable:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// True when the set has at least one source device.
        /// </summary>
        public static bool HasAnyDevice(this BaseDeviceSet set) {
            return set.SourceDevices.Any();
        }
    }
}
