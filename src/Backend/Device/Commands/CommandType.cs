/*
 * 64-bit flags naming device commands, so a whole set of commands fits in one value that can be
 * tested bit by bit. Single commands occupy bits 0 to 22, 30, 31, 39, 40, 50 to 54 and 60, and the
 * last three members combine several of them.
 */
using System;
using Sydenor.Utils;

namespace Sydenor.Backend.Device.Commands
{
    [Flags]
    public enum CommandType : Int64
    {
        None                                     = 0,
        SetTargetPower                           = 1 << 0,
        SetSimParameters                         = 1 << 1,
        SetTargetGear                            = 1 << 2,
        GetCurrentGear                           = 1 << 3,
        GetResistanceControlType                 = 1 << 4,
        SetResistanceControlType                 = 1 << 5,
        SupportGearing                           = 1 << 6,
        SetCircumference                         = 1 << 7,
        SetSystemWeight                          = 1 << 8,
        SetTargetInclination                     = 1 << 9,
        GetAutoZeroSupport                       = 1 << 10,
        GetAutoZero                              = 1 << 11,
        SetAutoZero                              = 1 << 12,
        SetManualZeroSupport                     = 1 << 13,
        SetManualZero                            = 1 << 14,
        RequestCrankLength                       = 1 << 15,
        SetCrankLength                           = 1 << 16,
        WarmupRollDownCalibration                = 1 << 17,
        StartRollDownCalibration                 = 1 << 18,
        StopRollDownCalibration                  = 1 << 19,
        GetRollDownCalibrationStatus             = 1 << 20,
        GetRollDownCalibrationParameters         = 1 << 21,
        GetRollDownCalibrationType               = 1 << 22,
        /// <summary>
        /// 1 &lt;&lt; 30 stays positive as an int (0x40000000), so it needs no cast.
        /// </summary>
        GetBatteryLevel                          = 1 << 30,
        /// <summary>
        /// The cast matters here. As an int, 1 &lt;&lt; 31 is -2147483648, which widens to
        /// 0xFFFFFFFF80000000 and would set bits 31 to 63; shifting a cast Int64 gives 0x80000000
        /// instead.
        /// </summary>
        GetPnPId                                 = ((Int64)1 << 31),
        GetSensorLocation                        = ((Int64)1 << 39),
        GetSupportedSensorLocations              = ((Int64)1 << 40),
        RequestFtmsControl                       = ((Int64)1 << 50),
        StartTraining                            = ((Int64)1 << 51),
        PauseTraining                            = ((Int64)1 << 52),
        ResumeTraining                           = ((Int64)1 << 53),
        StopTraining                             = ((Int64)1 << 54),
        RequestAntPage                           = ((Int64)1 << 60),
        
        /// <summary>
        /// RunningDevice is bits 30 and 1, that is GetBatteryLevel plus SetSimParameters.
        /// </summary>
        [ObsoleteRunningMode]
        RunningDevice                            = (1 << 30) | (1 << 1),
        
        /// <summary>
        /// 7 &lt;&lt; 1 is 0b1110, which sets bits 1 to 3. Adding bits 0 and 30 gives 0x4000000F:
        /// SetTargetPower, SetSimParameters, SetTargetGear, GetCurrentGear and GetBatteryLevel.
        /// HasFlag(CyclingDevice) holds only when all five are set.
        /// </summary>
        CyclingDevice                            = (1 << 30) | (7 << 1) | (1 << 0),
        /// <summary>
        /// Covers bits 51 to 54, the start, pause, resume and stop commands; RequestFtmsControl at
        /// bit 50 is not included.
        /// </summary>
        TrainingController                       = StartTraining | PauseTraining | ResumeTraining | StopTraining
    }
}
