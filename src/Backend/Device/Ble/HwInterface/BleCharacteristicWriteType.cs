/*
 * Chooses whether a write waits for the peripheral's response.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public enum BleCharacteristicWriteType
    {
        WriteWithResponse,
        WriteWithoutResponse
    }
}
