/*
 * 16-bit op codes counting up one by one from 0x1000. _Removed holds 0x100B, so
 * SetWheelCircumference, written as 4108, is 0x100C and continues the run.
 */
using System;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public enum ControlPointOpCode : Int16
    {
        SetControlAndTarget = 0x1000,
        GetControlAndTarget,
        SetGearRatio,
        GetGearRatio,
        GetWheelCircumference,
        BeamOutOfBoundsIndication,
        SetHubAddress,
        GetHubAddress,
        PairToHub,
        MeasuredRollDownTimeIndication,
        GetCalibrationValue,
        _Removed,
        SetWheelCircumference = 4108
    }
}
