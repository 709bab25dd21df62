/*
 * Receives the disconnected peripheral and the response describing the disconnect.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public delegate void PeripheralDisconnectedCallback(
        IBleHwInterface hwInterface,
        BlePeripheralInfo peripheral,
        BleResponse response);
}
