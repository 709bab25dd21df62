/*
 * Collects the info data of a source's devices as a list, with duplicates dropped by the data
 * type's equality.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Extensions {
    public static class SourceDeviceExtension {

        public static List<DeviceInfoData> SourceDevicesData(this ISourceDevice source) {
            return source.SourceDevices.Select(d => d.DeviceInfo.ToData()).Distinct().ToList();
        }
    }
}
