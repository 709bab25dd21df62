/*
 * Status codes with explicit values. No member has 3, so RangeError is 4 and AntConfigError is 7.
 */
namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public enum ResponseStatusCode
    {
        Success = 0,
        UnspecifiedError = 1,
        WrongMode = 2,
        RangeError = 4,
        WrongState = 5,
        InvalidParam = 6,
        AntConfigError = 7
    }
}
