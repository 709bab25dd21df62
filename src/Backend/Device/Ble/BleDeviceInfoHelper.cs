/*
 * Derives a DeviceInfo for a BLE peripheral from the service UUIDs in its advertisement. A fixed
 * table maps each known service to the attributes it can supply and to the source types it counts
 * as. All matches are merged into one builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// Device info of a BLE peripheral from the services it advertises.
    /// </summary>
    public static class BleDeviceInfoHelper
    {
        /// <summary>
        /// Fitness-machine and FEC services count as controllable as well as giving power and
        /// cadence. The speed-and-cadence service is a speed-to-power source rather than a direct
        /// power source.
        /// </summary>
        private static readonly Dictionary<Guid, (SydenorAttribute[] Attributes, DeviceSourceType SourceTypes)> ServiceCapabilities =
            new Dictionary<Guid, (SydenorAttribute[], DeviceSourceType)>
            {
                { BleApi.Services.HeartRate, (new[] { SydenorAttribute.HeartRate }, DeviceSourceType.HeartRate) },
                { BleApi.Services.CyclingPower, (new[] { SydenorAttribute.Power }, DeviceSourceType.CyclingPower) },
                { BleApi.Services.Csc, (new[] { SydenorAttribute.Speed, SydenorAttribute.Cadence }, DeviceSourceType.CyclingSpeedToPower | DeviceSourceType.CyclingCadence) },
                {
                    BleApi.Services.FitnessMachine,
                    (new[] { SydenorAttribute.Power, SydenorAttribute.Speed, SydenorAttribute.Cadence }, DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable)
                },
                {
                    BleApi.Services.TacxFec,
                    (new[] { SydenorAttribute.Power, SydenorAttribute.Speed, SydenorAttribute.Cadence }, DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable)
                },
                { BleApi.Services.Rsc, (new[] { SydenorAttribute.Speed, SydenorAttribute.Cadence }, DeviceSourceType.RunningSpeed | DeviceSourceType.RunningCadence) }
            };

        /// <summary>
        /// Attributes and source types are those of the advertised services the app knows; the
        /// name is the advertised one.
        /// </summary>
        public static DeviceInfo CreateFromAdvInfo(BleAdvertisementInfo info)
        {
            var builder = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, info.Peripheral);
            // A peripheral that advertised no services gets an info with no attributes or source
            // types, rather than failing.
            foreach (var service in info.Services ?? Enumerable.Empty<Guid>())
            {
                // Services not in the table add nothing. For example, advertising HeartRate and
                // CyclingPower plus an unknown UUID gives the HeartRate and Power attributes, with
                // the HeartRate | CyclingPower source types.
                if (ServiceCapabilities.TryGetValue(service, out var capabilities))
                {
                    builder.AddAttributes(capabilities.Attributes).AddSourceTypes(capabilities.SourceTypes);
                }
            }

            return builder.Build();
        }
    }
}
