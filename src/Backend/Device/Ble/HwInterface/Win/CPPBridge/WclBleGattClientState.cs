/*
 * Connection states of a GATT client, from Disconnected (0) to Disconnecting (4).
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    internal enum WclBleGattClientState
    {
        Disconnected,
        Preparing,
        Connecting,
        Connected,
        Disconnecting
    }
}
