/*
 * States of the Bluetooth manager's radio, numbered from HardwareNotFound (0) to Unknown (4).
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    // WCL_BLE_MANAGER_STATUS
    internal enum WclBleManagerStatus
    {
        HardwareNotFound = 0,
        UnsupportedRadio,
        RadioOff,
        RadioOn,
        Unknown
    }
}
