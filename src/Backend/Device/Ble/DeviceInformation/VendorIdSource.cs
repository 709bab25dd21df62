/*
 * One-byte source of a vendor ID: Bluetooth SIG (1) or USB Implementers Forum (2).
 */
namespace Sydenor.Backend.Device.Ble.DeviceInformation
{
    public enum VendorIdSource : byte
    {
        BluetoothSIG = 0x01,
        UsbImplementersForum = 0x02
    }
}
