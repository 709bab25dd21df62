/*
 * Combinable bits naming device-specific fixes. Bits 0 to 4, 11 and 21 to 23 are used; for
 * example, CyclingPowerFeature16BitResponse is 1 << 11 (0x800).
 */
using System;

namespace Sydenor.Backend.Device.Ble.Service
{
    [Flags]
    public enum FixType
    {
        None = 0,
        WattbikeEndian = 1,
        EliteDiretoXMissingCrankRevolution = 1<<1,
        EliteDiretoXMissingSecondByteFlagsData = 1<<2,
        StrydMissingCrankRevolution = 1<<3,
        V3BadCrankRevolutionData = 1<<4,
        CyclingPowerFeature16BitResponse = 1<<11,
        FtmsFeature7ByteResponse = 1<<21,
        FtmsInclinationInsteadOfBikeSimulation = 1<<22,
        OrekaFtmsFeatureEmpty = 1<<23
    }
}
