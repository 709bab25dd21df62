/*
 * One-byte brake modes with implicit values 0, 1 and 2, set by declaration order.
 */
namespace Sydenor.Backend.Device.Ble.Elite
{
    public enum BreakingMode : byte
    {
        TargetPower,
        BrakeLevel,
        Simulation
    }
}
