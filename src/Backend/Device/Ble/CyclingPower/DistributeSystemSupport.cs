/*
 * Four values, 0 to 3, for distributed system support.
 */
namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public enum DistributeSystemSupport
    {
        Unspecified = 0,
        NotSupported,
        Supported,
        RFU
    }
}
