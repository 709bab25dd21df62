using System.Collections.Generic;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// A device or a group of devices that can act as a source of the given source types.
    /// </summary>
    public interface ISourceDevice
    {
        SourceDeviceType Type { get; }

        /// <summary>
        /// The real devices behind this source.
        /// </summary>
        IEnumerable<BaseDevice> SourceDevices { get; }

        DeviceSourceType SupportedSourceTypes { get; }
    }
}
