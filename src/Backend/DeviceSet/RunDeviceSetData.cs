/*
 * A serializable snapshot of a RunDeviceSet: the device list plus the serialized speed, heart rate
 * and cadence sources, each null when that slot is empty.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Utils;

namespace Sydenor.Backend.DeviceSet
{
    [Serializable]
    [ObsoleteRunningMode]
    public class RunDeviceSetData : SourceDeviceData
    {
        public SourceDeviceData SpeedSource;
        public SourceDeviceData HeartRateSource;
        public SourceDeviceData CadenceSource;

        public RunDeviceSetData()
        {
            // New instances start tagged as RunDeviceSet; From also copies the set's own Type.
            Type = SourceDeviceType.RunDeviceSet;
        }

        public static RunDeviceSetData From(RunDeviceSet source)
        {
            return new RunDeviceSetData
            {
                Devices = source.SourceDevicesData(),
                Type = source.Type,
                SpeedSource = source.SpeedSource?.ToData(),
                HeartRateSource = source.HeartRateSource?.ToData(),
                CadenceSource = source.CadenceSource?.ToData()
            };
        }
    }
}
