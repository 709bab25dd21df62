/*
 * Mutable value wrapper that holds one RollDownCalibrationStatus in a public field.
 */
namespace Sydenor.Backend.Device.Calibration
{
    public struct KeepSpeedCalibrationStatus
    {
        public RollDownCalibrationStatus Status;

        public KeepSpeedCalibrationStatus(RollDownCalibrationStatus status)
        {
            Status = status;
        }
    }
}
