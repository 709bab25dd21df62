/*
 * Receives the interface whose Bluetooth state changed, together with the new state.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public delegate void BluetoothStateChangedCallback(IBleHwInterface hwInterface, BleState bleState);
}
