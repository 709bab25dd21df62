/*
 * 32-bit flags naming which targets a fitness machine accepts. Each target takes one bit, from
 * Speed at bit 0 to Cadence at bit 16.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    [Flags]
    public enum TargetSettingsFlags : UInt32
    {
        /// <summary>
        /// None is 0 and marks an empty set. HasFlag(None) is true for every value, so it cannot
        /// detect that case; an equality test can.
        /// </summary>
        None                                    = 0,
        Speed                                   = 1 << 0,
        Inclination                             = 1 << 1,
        ResistanceLevel                         = 1 << 2,
        Power                                   = 1 << 3,
        HearRate                                = 1 << 4,
        ExpendedEnergy                          = 1 << 5,
        StepNumber                              = 1 << 6,
        StrideNumber                            = 1 << 7,
        Distance                                = 1 << 8,
        Time                                    = 1 << 9,
        TimeIn2HRZones                          = 1 << 10,
        TimeIn3HRZones                          = 1 << 11,
        TimeIn5HRZones                          = 1 << 12,
        BikeSimulationParams                    = 1 << 13,
        WheelCircumference                      = 1 << 14,
        SpinDown                                = 1 << 15,
        /// <summary>
        /// Cadence is 1 &lt;&lt; 16 (0x10000), past the 16-bit range, so the values need the UInt32
        /// base type.
        /// </summary>
        Cadence                                 = 1 << 16
    }
}
