using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// One 8-byte ANT data page of a device type, decoded by the subclasses.
    /// </summary>
    public abstract class BasePageValue
    {
        protected BasePageValue(AntDeviceType deviceType, byte[] data)
        {
            DeviceType = deviceType;
            RawData = data;
        }

        public AntDeviceType DeviceType { get; }

        public byte[] RawData { get; }

        /// <summary>
        /// How the page answers a command; data pages report Success.
        /// </summary>
        public abstract CommandResponseCode ToDeviceCommandResponseCode();
    }
}
