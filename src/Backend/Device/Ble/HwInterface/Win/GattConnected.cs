/*
 * Reports a GATT connection result, together with the GATT thread that attempted it.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    internal delegate void GattConnected(WclBleGattThread gatt, BleResponse response);
}
