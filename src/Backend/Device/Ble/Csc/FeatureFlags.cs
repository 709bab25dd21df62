/*
 * Combinable bits naming which speed and cadence features a sensor reports.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Csc
{
    [Flags]
    internal enum FeatureFlags
    {
        WheelRevolution = 0x01,
        CrankRevolution = 0x02,
        MultipleLocation = 0x04
    }
}
