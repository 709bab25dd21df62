/*
 * Bits of the indoor bike data flags: MoreData at bit 0, then twelve data fields at bits 1 to 12.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    [Flags]
    public enum IndoorBikeDataFlag
    {
        MoreData             = 1 << 0,
        AverageSpeed         = 1 << 1,
        InstantCadence       = 1 << 2,
        AverageCadence       = 1 << 3,
        TotalDistance        = 1 << 4,
        ResistanceLevel      = 1 << 5,
        InstantPower         = 1 << 6,
        AveragePower         = 1 << 7,
        ExpendedEnergy       = 1 << 8,
        HeartRate            = 1 << 9,
        MetabolicEquivalent  = 1 << 10,
        ElapsedTime          = 1 << 11,
        /// <summary>
        /// RemainingTime, 1 &lt;&lt; 12 or 0x1000, is the top bit, so these flags fit in 16 bits.
        /// </summary>
        RemainingTime        = 1 << 12
    }
}
