/*
 * One-byte control types with explicit values 0 to 7, covering the resistance, warm-up,
 * calibration and reset modes.
 */
namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public enum ControlType : byte
    {
        HeadlessMode = 0,
        ManualPower = 1,
        ManualSlope = 2,
        PowerRange = 3,
        WarmUp = 4,
        RollDownCalibration = 5,
        ManualCalibration = 6,
        RestoreToFactoryDefault = 7
    }
}
