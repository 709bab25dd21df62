using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fitness machine status: an op code in byte 0 and its parameters; a new target power
    /// (sint16, W) and new simulation parameters (six bytes) are decoded.
    /// </summary>
    public class StatusValue : SuccessOnlyCharacteristicValue
    {
        public StatusValue(byte[] data) : base(BleApi.Characteristics.FitnessMachineStatus, data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("Empty fitness machine status", nameof(data));
            }

            StatusCode = (StatusOpCode) data[0];
            var parameters = data.Skip(1).ToArray();
            switch (StatusCode)
            {
                case StatusOpCode.TargetPowerChanged when parameters.Length >= 2:
                    PowerParams = new PowerParams(BitConverter.ToInt16(parameters, 0));
                    break;
                case StatusOpCode.IndoorBikeSimulationParametersChanged when parameters.Length >= 6:
                    SlopeParams = new SlopeParams(parameters);
                    break;
            }
        }

        public StatusOpCode StatusCode { get; }

        public PowerParams PowerParams { get; }

        public SlopeParams SlopeParams { get; }
    }
}
