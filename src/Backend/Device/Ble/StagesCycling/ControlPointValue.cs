/*
 * Parses a response from the Stages read characteristic. The first byte is the operation code and
 * the rest is kept as response data. A weight response must carry exactly five data bytes: the
 * first is dropped and the other four decode into SystemWeightParams.
 */
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;
using System;
using System.Linq;

namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    public class ControlPointValue : BaseCharacteristicValue
    {
        public OperationCode OperationCode { get; }
        public byte[] ResponseData { get; }

        /// <summary>
        /// Null unless the operation code is GetSetWeight.
        /// </summary>
        public SystemWeightParams SystemWeightParams { get; }

        public ControlPointValue(byte[] data)
            : base(BleApi.Characteristics.StagesRead, data)
        {
            // Null or empty input fails here, before the operation code is read.
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            OperationCode = (OperationCode)data.ToUInt8(0);

            ResponseData = data.Skip(1).ToArray();

            if (OperationCode == OperationCode.GetSetWeight)
            {
                if (ResponseData.Length != 5)
                {
                    throw new ArgumentException("Invalid data for " + Id.ToLogString() + "; " + $"OpCode: {OperationCode}, Data: {ResponseData.ToHexString()}.", nameof(ResponseData));
                }

                // Example: a 6-byte input gives the operation code plus 5 response bytes, and the
                // last four of those go to the weight parameters.
                SystemWeightParams = new SystemWeightParams(ResponseData.Skip(1).ToArray());
            }
        }


        /// <summary>
        /// Every value that parses reports success; its content is not inspected.
        /// </summary>
        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
