using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fitness machine control point response: the response op code 0x80, the op code of the
    /// request and its result. Trainers that echo the request's parameters after the result have
    /// them decoded: target power (sint16, W), simulation parameters (six bytes) or wheel
    /// circumference (uint16, 0.1 mm).
    /// </summary>
    public class ControlPointValue : BaseCharacteristicValue
    {
        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.FitnessMachineControlPoint, data)
        {
            if (data == null || data.Length < 3 || data[0] != (byte) ControlPointOpCode.ResponseOpCode)
            {
                throw new ArgumentException("Not a fitness machine control point response", nameof(data));
            }

            RequestCode = (ControlPointOpCode) data[1];
            Result = (ControlPointResponseValue) data[2];

            var parameters = data.Skip(3).ToArray();
            switch (RequestCode)
            {
                case ControlPointOpCode.TargetPower when parameters.Length >= 2:
                    PowerParams = new PowerParams(BitConverter.ToInt16(parameters, 0));
                    break;
                case ControlPointOpCode.IndoorBikeSimulationParameter when parameters.Length >= 6:
                    SlopeParams = new SlopeParams(parameters);
                    break;
                case ControlPointOpCode.WheelCircumference when parameters.Length >= 2:
                    Circumference = BitConverter.ToUInt16(parameters, 0) * 0.0001;
                    break;
            }
        }

        public ControlPointOpCode RequestCode { get; }

        public ControlPointResponseValue Result { get; }

        public PowerParams PowerParams { get; }

        public SlopeParams SlopeParams { get; }

        /// <summary>
        /// Metres; null when the response carries none.
        /// </summary>
        public double? Circumference { get; }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            switch (Result)
            {
                case ControlPointResponseValue.Success:
                    return CommandResponseCode.Success;
                case ControlPointResponseValue.NotSupported:
                    return CommandResponseCode.NotSupported;
                case ControlPointResponseValue.InvalidParameter:
                    return CommandResponseCode.InvalidParameter;
                default:
                    return CommandResponseCode.OperationFailed;
            }
        }
    }
}
