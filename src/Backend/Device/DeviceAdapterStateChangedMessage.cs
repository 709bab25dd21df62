using Caliburn.Micro;

namespace Sydenor.Backend.Device
{
    /// <summary>
    ///     Notifies that the state of a device adapter changed
    /// </summary>
    public class DeviceAdapterStateChangedMessage
    {
        public DeviceAdapterStateChangedMessage(ConnectionInterface connectionInterface, DeviceAdapterState state)
        {
            this.ConnectionInterface = connectionInterface;
            this.State = state;
        }

        public ConnectionInterface ConnectionInterface { get; }

        public DeviceAdapterState State { get; }
    }
}
