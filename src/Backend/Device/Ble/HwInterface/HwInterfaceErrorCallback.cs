/*
 * Receives the interface that raised an error, together with the error.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public delegate void HwInterfaceErrorCallback(IBleHwInterface hwInterface, BleHwInterfaceError error);
}
