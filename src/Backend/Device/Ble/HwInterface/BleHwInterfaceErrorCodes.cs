/*
 * Names hardware interface error code 11 as the connection limit being reached.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public enum BleHwInterfaceErrorCodes
    {
        CBErrorConnectionLimitReached = 11
    }
}
