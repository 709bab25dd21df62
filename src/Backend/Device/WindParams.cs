using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Wind resistance coefficient (kg/m), wind speed and drafting factor. The bytes are the seven
    /// data bytes of the ANT+ FE wind resistance page (0x32): four reserved bytes of 0xFF, the
    /// coefficient in 0.01 kg/m, the wind speed in km/h offset by 127, and the drafting factor in
    /// 0.01 units.
    /// </summary>
    public class WindParams : BaseParams
    {
        private const int Size = 7;
        private const double CwResolution = 0.01;
        private const int WindSpeedOffset = 127;
        private const double DraftingFactorResolution = 0.01;

        public double Cw { get; }

        /// <summary>
        /// Wind speed in km/h, positive for head wind.
        /// </summary>
        public int WindSpeed { get; }

        public double DraftingFactor { get; }

        /// <summary>
        /// The environment's wind speed is in metres per second; no drafting is applied.
        /// </summary>
        public WindParams(SimModeParameters parameters, IDeviceEnvironment environment)
        {
            Cw = parameters.WindResistanceCoefficient;
            WindSpeed = (int) Math.Round(environment.WindSpeed * 3.6);
            DraftingFactor = 1.0;
        }

        /// <summary>
        /// Reads bytes 4, 5 and 6 of the seven bytes that follow the page number.
        /// </summary>
        public WindParams(byte[] data)
        {
            if (data == null || data.Length != Size)
            {
                throw new ArgumentException($"{nameof(data)} must be {Size} bytes long");
            }

            Cw = data[4] * CwResolution;
            WindSpeed = data[5] - WindSpeedOffset;
            DraftingFactor = data[6] * DraftingFactorResolution;
        }

        protected override byte[] GenerateBytes()
        {
            return new byte[]
            {
                0xFF, 0xFF, 0xFF, 0xFF,
                ToByte(Cw / CwResolution),
                ToByte(WindSpeed + WindSpeedOffset),
                ToByte(DraftingFactor / DraftingFactorResolution)
            };
        }
    }
}
