using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Indoor bike simulation parameters of the BLE Fitness Machine service. The bytes are its
    /// six-byte layout: wind speed (sint16, 0.001 m/s), grade (sint16, 0.01 %), rolling resistance
    /// (uint8, 0.0001) and wind resistance coefficient (uint8, 0.01 kg/m), little-endian. Slope is
    /// a fraction (0.05 for 5 %).
    /// </summary>
    public class SlopeParams : BaseParams
    {
        private const int Size = 6;

        public double WindSpeed { get; }

        public double Slope { get; }

        public double RollingResistanceCoefficient { get; }

        public double WindResistanceCoefficient { get; }

        public SlopeParams(SimModeParameters parameters, IDeviceEnvironment environment)
        {
            WindSpeed = environment.WindSpeed;
            Slope = parameters.Slope;
            RollingResistanceCoefficient = environment.RollingResistanceCoefficient;
            WindResistanceCoefficient = parameters.WindResistanceCoefficient;
        }

        /// <summary>
        /// Reads the six-byte layout, as carried by the status characteristic when the simulation
        /// parameters change.
        /// </summary>
        public SlopeParams(byte[] data)
        {
            if (data == null || data.Length < Size)
            {
                throw new ArgumentException($"{nameof(data)} must be {Size} bytes long");
            }

            WindSpeed = BitConverter.ToInt16(data, 0) * 0.001;
            Slope = BitConverter.ToInt16(data, 2) * 0.0001;
            RollingResistanceCoefficient = data[4] * 0.0001;
            WindResistanceCoefficient = data[5] * 0.01;
        }

        protected override byte[] GenerateBytes()
        {
            var windSpeed = ToInt16(WindSpeed / 0.001);
            var grade = ToInt16(Slope / 0.0001);
            return new byte[]
            {
                (byte) (windSpeed & 0xFF), (byte) ((windSpeed >> 8) & 0xFF),
                (byte) (grade & 0xFF), (byte) ((grade >> 8) & 0xFF),
                ToByte(RollingResistanceCoefficient / 0.0001),
                ToByte(WindResistanceCoefficient / 0.01)
            };
        }

        private static short ToInt16(double value) => (short) Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value)));
    }
}
