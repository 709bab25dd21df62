/*
 * Bit flags in a ushort: each source owns one bit, so CyclingPower | HeartRate is 1 | 4 = 5, and
 * None, zero, means no source.
 */
using System;

namespace Sydenor.UI.Device
{
    [Flags]
    public enum DeviceSourceType : ushort
    {
        None = 0,
        CyclingPower = 1 << 0,
        CyclingSpeedToPower = 1 << 1,
        HeartRate = 1 << 2,
        CyclingCadence = 1 << 3,
        CyclingControllable = 1 << 4,

        /// <summary>
        /// Bits 5 to 8 all carry the ObsoleteRunningMode attribute.
        /// </summary>
        [Sydenor.Utils.ObsoleteRunningMode]
        RunningPower = 1 << 5,
        [Sydenor.Utils.ObsoleteRunningMode]
        RunningSpeed = 1 << 6,
        [Sydenor.Utils.ObsoleteRunningMode]
        RunningCadence = 1 << 7,
        [Sydenor.Utils.ObsoleteRunningMode]
        RunningControllable = 1 << 8,
    }
}
