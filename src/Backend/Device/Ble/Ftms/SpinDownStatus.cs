/*
 * One-byte spin-down states. _Reserved holds 0, so SpinDownRequested is 1 and Success is 2.
 */
namespace Sydenor.Backend.Device.Ble.Ftms
{
    public enum SpinDownStatus : byte
    {
        _Reserved = 0,
        SpinDownRequested,
        Success,
        Error,
        StopPedaling
    }
}
