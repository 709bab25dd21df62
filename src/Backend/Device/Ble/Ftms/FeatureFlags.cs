/*
 * 32-bit flags naming the fitness machine features a device reports. Each feature takes one bit,
 * from AverageSpeed at bit 0 to DataRetention at bit 16.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    [Flags]
    public enum FeatureFlags : UInt32
    {
        /// <summary>
        /// None is 0. Enum.HasFlag(None) returns true for every value, so an equality test is the
        /// one that detects an empty feature set.
        /// </summary>
        None                                      = 0,
        AverageSpeed                              = 1 << 0,
        Cadence                                   = 1 << 1,
        TotalDistance                             = 1 << 2,
        Inclination                               = 1 << 3,
        ElevationGain                             = 1 << 4,
        Pace                                      = 1 << 5,
        StepCount                                 = 1 << 6,
        ResistanceLevel                           = 1 << 7,
        StrideCount                               = 1 << 8,
        ExtendedEnergy                            = 1 << 9,
        HeartRate                                 = 1 << 10,
        MetabolicEquivalent                       = 1 << 11,
        ElapsedTime                               = 1 << 12,
        RemainingTime                             = 1 << 13,
        Power                                     = 1 << 14,
        ForceOnBeltAndPowerOutput                 = 1 << 15,
        /// <summary>
        /// DataRetention is 1 &lt;&lt; 16 (0x10000), beyond 16 bits, so these values need the
        /// UInt32 base type.
        /// </summary>
        DataRetention                             = 1 << 16
    }
}
