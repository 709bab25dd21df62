/*
 * Reports a GATT disconnection result, together with the GATT thread involved.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    internal delegate void GattDisconnected(WclBleGattThread gatt, BleResponse response);
}
