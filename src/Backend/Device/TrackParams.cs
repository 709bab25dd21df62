using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Slope as a fraction (0.05 for 5 %) and rolling resistance coefficient. The bytes are the
    /// seven data bytes of the ANT+ FE track resistance page (0x33): four reserved bytes of 0xFF,
    /// the grade in 0.01 % units offset by -200 % (little-endian), and the rolling resistance in
    /// 5e-5 units.
    /// </summary>
    public class TrackParams : BaseParams
    {
        private const int Size = 7;
        private const double GradeResolution = 0.01;
        private const double GradeOffset = 200.0;
        private const double PercentPerFraction = 100.0;
        private const double RollingResistanceResolution = 0.00005;

        public double Slope { get; }

        public double RollingResistanceCoefficient { get; }

        public TrackParams(SimModeParameters parameters, IDeviceEnvironment environment)
        {
            Slope = Math.Max(-GradeOffset, Math.Min(GradeOffset, parameters.Slope * PercentPerFraction)) / PercentPerFraction;
            RollingResistanceCoefficient = environment.RollingResistanceCoefficient;
        }

        /// <summary>
        /// Reads the grade from bytes 4-5 and the rolling resistance from byte 6 of the seven bytes
        /// that follow the page number.
        /// </summary>
        public TrackParams(byte[] data)
        {
            if (data == null || data.Length != Size)
            {
                throw new ArgumentException($"{nameof(data)} must be {Size} bytes long");
            }

            Slope = (BitConvertHelper.ToUInt16(data, 4) * GradeResolution - GradeOffset) / PercentPerFraction;
            RollingResistanceCoefficient = data[6] * RollingResistanceResolution;
        }

        protected override byte[] GenerateBytes()
        {
            var grade = (ushort) Math.Round((Slope * PercentPerFraction + GradeOffset) / GradeResolution);
            var crr = ToByte(RollingResistanceCoefficient / RollingResistanceResolution);
            return new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, (byte) (grade & 0xFF), (byte) (grade >> 8), crr };
        }
    }
}
