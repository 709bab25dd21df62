/*
 * Names where accumulated torque comes from: wheel (0) or crank (1).
 */
namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public enum AccumulatedTorqueSource
    {
        WheelBased = 0,
        CrankBased = 1
    }
}
