/*
 * Bits of the cycling power feature value. Bits 0 to 19 each name one feature, and bits 20 and 21
 * hold a two-bit distributed system support setting.
 */
using System;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    // Table 2.2: Cycling Power Feature characteristic
    [Flags]
    public enum FeatureFlags
    {
        /// <summary>
        /// Values are written as shifts so each bit index is visible; for example, 1 &lt;&lt; 10 is
        /// 0x400.
        /// </summary>
        PedalPowerBalanceSupported                  = 1 << 0,
        AccumulatedTorqueSupported                  = 1 << 1,
        WheelRevolutionDataSupported                = 1 << 2,
        CrankRevolutionDataSupported                = 1 << 3,
        ExtremeMagnitudesSupported                  = 1 << 4,
        ExtremeAnglesSupported                      = 1 << 5,
        DeadSpotAnglesSupported                     = 1 << 6,
        AccumulatedEnergySupported                  = 1 << 7,
        OffsetCompensationIndicatorSupported        = 1 << 8,
        OffsetCompensationSupported                 = 1 << 9,
        CyclingPowerMeasurementCharacteristicContentMaskingSupported = 1 << 10,
        MultipleSensorLocationsSupported            = 1 << 11,
        CrankLengthAdjustmentSupported              = 1 << 12,
        ChainLengthAdjustmentSupported              = 1 << 13,
        ChainWeightAdjustmentSupported              = 1 << 14,
        SpanLengthAdjustmentSupported               = 1 << 15,
        SensorMeasurementContext                    = 1 << 16,
        InstantaneousMeasurementDirectionSupported  = 1 << 17,
        FactoryCalibrationDateSupported             = 1 << 18,
        EnhancedOffsetCompensationSupported         = 1 << 19,
        /// <summary>
        /// 3 &lt;&lt; 20 is 0x300000 and sets bits 20 and 21 together. Masking a feature value with
        /// it and shifting right by 20 gives 0 to 3, the range of DistributeSystemSupport. Bit 21
        /// is shared with DistributeSystemSupport2 (0x200000).
        /// </summary>
        DistributeSystemSupport1                    = 3 << 20,
        DistributeSystemSupport2                    = 1 << 21,
    }
}
