/*
 * Decodes a running speed and cadence measurement payload into flags, speed and cadence, read at
 * fixed byte offsets, and rejects null payloads and those shorter than four bytes.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    public class MeasurementValue : SuccessOnlyCharacteristicValue
    {
        public MeasurementFlags Flags { get; }
        public double Speed { get; }
        public int Cadence { get; }

        public MeasurementValue(byte[] data) : base(BleApi.Characteristics.RscMeasurement, data)
        {
            if (data == null || data.Length < 4)
            { throw new System.ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data)); }

            Flags = (MeasurementFlags)BitConvertHelper.ToUInt8(data, 0);
            // Bytes 1–2 hold speed in 1/256 units, so a raw value of 640 gives 2.5. Bytes beyond
            // the fourth are not read here.
            Speed = BitConvertHelper.ToUInt16(data, 1) / 256.0;
            Cadence = BitConvertHelper.ToUInt8(data, 3);
        }
    }
}
