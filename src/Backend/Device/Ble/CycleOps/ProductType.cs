/*
 * Names product identifiers: Unknown is 0, the default of an unset value, and the known products
 * hold 11 and 14 to 24.
 */
namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public enum ProductType
    {
        Unknown = 0,
        PowerTap = 11,
        PowerBeam = 14,
        Phantom = 15,
        PowerTapDual = 16,
        C1ChainRing = 17,
        P1Pedal = 18,
        JouleGps = 19,
        DirectDriveTrainer = 20,
        DualSpeedCadence = 21,
        PowerCalDuo = 22,
        PowerTapHighSpeed = 23,
        PowerTapG4 = 24
    }
}
