using System;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
    /// <summary>
    /// Sensor location characteristic: one byte naming where the sensor is mounted.
    /// </summary>
    public class SensorLocationValue : SuccessOnlyCharacteristicValue
    {
        public SensorLocationValue(byte[] data) : base(BleApi.Characteristics.SensorLocation, data)
        {
            if (data == null || data.Length < 1)
            {
                throw new ArgumentException("Empty sensor location", nameof(data));
            }

            SensorLocation = (SensorLocation) data[0];
        }

        public SensorLocation SensorLocation { get; }
    }
}
