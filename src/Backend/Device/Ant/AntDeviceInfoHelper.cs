using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.Scan;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Device info and display names for ANT+ devices.
    /// </summary>
    public static class AntDeviceInfoHelper
    {
        public static DeviceInfo CreateFromAdvInfo(AntChannelInfo info)
        {
            return new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.ANT, info.ChannelId)
                .Name(info.Name)
                .Manufacturer(info.Manufacturer?.ManufacturerToString())
                .AddAttributes(info.SupportedAttributes)
                .AddSourceTypes(info.SupportedDeviceSourceTypes)
                .Build();
        }

        /// <summary>
        /// Manufacturer, model and device number separated by spaces, skipping the parts that are
        /// not known, e.g. "Tacx Neo 12345" or "Garmin 4321".
        /// </summary>
        public static string ComposeName(string model, string manufacturer, ushort deviceNumber)
        {
            var parts = new List<string> { manufacturer, model }.Where(part => !string.IsNullOrEmpty(part)).ToList();
            parts.Add(deviceNumber.ToString());
            return string.Join(" ", parts);
        }
    }
}
