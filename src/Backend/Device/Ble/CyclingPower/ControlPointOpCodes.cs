/*
 * Names the cycling power control point op codes and the result values returned for them. The
 * request codes take implicit values that count up from SetCumulativeValue at 1 to
 * StartEnhancedOffsetCompensation at 16, and ResponseCode is 0x20 (32).
 */
using System;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    //  Cycling Power Service
    //  org.bluetooth.characteristic.cp_control_point 
    //
    [Flags]
    public enum ControlPointOpCodes
    {
        _Reserved = 0x00,

        // Table 3.46: Cycling Power Control Point OpCodes
        SetCumulativeValue,
        /// <summary>
        /// Each implicit value is one more than the member above it, so inserting or reordering a
        /// member here shifts every later op code sent to a device.
        /// </summary>
        UpdateSensorLocation,
        RequestSupportedSensorLocations,
        SetCrankLength,
        RequestCrankLength,
        SetChainLength,
        RequestChainLength,
        SetChainWeight,
        RequestChainWeight,
        SetSpanLength,
        RequestSpanLength,
        StartOffsetCompensation,
        MaskCyclingPowerMeasurementCharacteristicContent,
        RequestSamplingRate,
        RequestFactoryCalibrationDate,
        StartEnhancedOffsetCompensation,

        ResponseCode = 0x20
    }

    public enum ControlPointResponseValue
    {
        Success = 0x01,
        NotSupported = 0x02,
        InvalidParameter = 0x03,
        OperationFailed = 0x04
    }
}
