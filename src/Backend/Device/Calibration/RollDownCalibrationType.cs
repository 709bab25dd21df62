/*
 * Two kinds of roll-down calibration: HitSpeed (0) and KeepSpeed (1).
 */
namespace Sydenor.Backend.Device.Calibration
{
    public enum RollDownCalibrationType
    {
        HitSpeed,
        KeepSpeed
    }
}
