/*
 * Whether a GATT read goes to the device (0x01) or to the cache (0x02).
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    internal enum WclBleGattOperationFlag
    {
        None = 0x00,
        ReadFromDevice = 0x01,
        ReadFromCache = 0x02
    }
}
