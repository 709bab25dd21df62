using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Tells which source types a device is assigned to.
    /// </summary>
    public interface IDeviceSourceTypeProvider
    {
        DeviceSourceType GetSourceTypesDeviceIsAssignedTo(AbstractDevice device);
    }
}
