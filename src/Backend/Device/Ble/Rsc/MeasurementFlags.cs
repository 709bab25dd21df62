/*
 * Bits marking which optional running speed data a measurement holds.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    [Flags]
    public enum MeasurementFlags
    {
        InstantStrideLength = 0x01,
        TotalDistance = 0x02,
        WalkingRunning = 0x04
    }
}
