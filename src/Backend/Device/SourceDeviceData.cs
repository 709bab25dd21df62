/*
 * Serialisable snapshot of a source device: its device infos and its source type. From copies both
 * out of a live ISourceDevice.
 */
using System.Collections.Generic;
using Sydenor.Backend.Device.Extensions;

namespace Sydenor.Backend.Device
{
    [System.Serializable]
    public class SourceDeviceData
    {
        public List<DeviceInfoData> Devices = new List<DeviceInfoData>();
        public SourceDeviceType Type;

        public static SourceDeviceData From(ISourceDevice source)
        {
            return new SourceDeviceData()
            {
                Devices = source.SourceDevicesData(),
                Type = source.Type
            };
        }
    }
}
