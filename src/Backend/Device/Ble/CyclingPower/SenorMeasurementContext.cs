/*
 * Whether a power sensor measures force (0) or torque (1).
 */
namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public enum SenorMeasurementContext
    {
        ForceBased  = 0,
        TorqueBased = 1
    }
}
