/*
 * Result codes 0x00 to 0x05, plus TrainerError at 0x40.
 */
namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public enum ResponseCode
    {
        Reserved = 0x00,
        Success = 0x01,
        OperationNotSupported = 0x02,
        UnspecifiedError = 0x03,
        AuthenticateFailed = 0x04,
        CalibrationError = 0x05,
        TrainerError = 0x40
    }
}
