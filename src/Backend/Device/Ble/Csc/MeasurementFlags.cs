/*
 * Bits marking whether wheel or crank revolution data is present in a measurement.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Csc
{
    [Flags]
    public enum MeasurementFlags
    {
        WheelRevolution = 0x01,
        CrankRevolution = 0x02
    }
}
