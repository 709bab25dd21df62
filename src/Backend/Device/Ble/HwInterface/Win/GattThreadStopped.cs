/*
 * Receives the main thread and the GATT thread that stopped.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    internal delegate void GattThreadStopped(WclBleMainThread thread, WclBleGattThread gatt);
}
