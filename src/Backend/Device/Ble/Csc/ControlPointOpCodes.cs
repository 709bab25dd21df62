/*
 * Names the op codes and result values exchanged on the speed and cadence control point.
 * ResponseCode is 0x10 (16), set apart from the request codes 1 to 4.
 */
namespace Sydenor.Backend.Device.Ble.Csc
{
    //  Cycling Speed and Cadence Service
    //  org.bluetooth.characteristic.sc_control_point
    //
    public enum ControlPointOpCodes
    {
        _Reserved = 0,

        SetCumulativeValue = 1,
        StartSensorCalibration = 2,
        UpdateSensorLocations = 3,
        RequestSupportedSensorLocations = 4,

        ResponseCode = 0x10
    }

    public enum ControlPointResponseValue
    {
        Success = 1,
        NotSupported = 2,
        InvalidParameter = 3,
        OperationFailed = 4
    }
}
