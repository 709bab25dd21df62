/*
 * One-byte FTMS control point op codes, and the result values a device returns for them.
 */
namespace Sydenor.Backend.Device.Ble.Ftms
{
    public enum ControlPointOpCode : byte
    {
        /// <summary>
        /// Implicit values run from RequestControl at 0 to TargetCadence at 20, so the members must
        /// keep this order to keep their codes.
        /// </summary>
        RequestControl = 0,
        Reset,
        TargetSpeed,
        TargetInclination,
        TargetResistanceLevel,
        TargetPower,
        TargetHeartRate,
        StartOrResume,
        StopOrPause,
        TargetExpendEnergy,
        TargetNumberOfSteps,
        TargetNumberOfStrides,
        TargetDistance,
        TargetTrainingTime,
        TargetTime2Zones,
        TargetTime3Zones,
        TargetTime5Zones,
        IndoorBikeSimulationParameter,
        WheelCircumference,
        SpinDown,
        TargetCadence,
        
        /// <summary>
        /// 0x80 (128) lies far above the request codes 0 to 20, so a leading byte of 0x80 tells a
        /// response apart from any request.
        /// </summary>
        ResponseOpCode = 0x80
    }

    public enum ControlPointResponseValue : byte
    {
        Reserved = 0,
        Success = 1,
        NotSupported = 2,
        InvalidParameter = 3,
        OperationFailed = 4,
        ControlNotPermitted = 5
    }
}
