/*
 * Receives the peripheral a connect attempt was for, together with its response.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public delegate void PeripheralConnectedCallback(IBleHwInterface hwInterface, BlePeripheralInfo peripheral,
        BleResponse response);
}
