/*
 * Roll-down calibration states, numbered by declaration order from NotSupported (0) to Failed (6).
 */
namespace Sydenor.Backend.Device.Calibration
{
    public enum RollDownCalibrationStatus
    {
        NotSupported,
        NotCalibrated,
        WarmUp,
        Initializing,
        InProgress,
        Success,
        Failed
    }
}
