/*
 * Bits 0 to 12 of the cycling power measurement flags. Most of them mark an optional field as
 * present.
 */
using System;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    [Flags]
    public enum MeasurementFlags
    {
        // Table 2.6: Cycling Power Measurement characteristic
        PedalPowerBalancePresent          = 1 << 0,
        /// <summary>
        /// Bits 1 and 3 share their names with the PedalPowerBalanceReference and
        /// AccumulatedTorqueSource enums, whose values 0 and 1 line up with a clear or set bit.
        /// </summary>
        PedalPowerBalanceReference        = 1 << 1,
        AccumulatedTorquePresent          = 1 << 2,
        AccumulatedTorqueSource           = 1 << 3,
        WheelRevolutionDataPresent        = 1 << 4,
        CrankRevolutionDataPresent        = 1 << 5,
        ExtremeForceMagnitudesPresent     = 1 << 6,
        ExtremeTorqueMagnitudesPresent    = 1 << 7,
        ExtremeAnglesPresent              = 1 << 8,
        TopDeadSpotAnglePresent           = 1 << 9,
        BottomDeadSpotAnglePresent        = 1 << 10,
        AccumulatedEnergyPresent          = 1 << 11,
        /// <summary>
        /// OffsetCompensationIndicator is bit 12 (0x1000), the highest flag here, so all of these
        /// flags fit in 16 bits.
        /// </summary>
        OffsetCompensationIndicator       = 1 << 12,
    }
}
