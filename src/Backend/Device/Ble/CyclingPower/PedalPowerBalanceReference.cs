/*
 * Two values for the pedal power balance reference: Unknown (0) and Left (1).
 */
namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public enum PedalPowerBalanceReference
    {
        Unknown = 0,
        Left
    }
}
