using System;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Target power in watts. The bytes are the seven data bytes of the ANT+ FE target power page
    /// (0x31): five reserved bytes of 0xFF, then the power in 0.25 W units, little-endian.
    /// </summary>
    public class PowerParams : BaseParams
    {
        private const int Size = 7;

        public int Power { get; }

        public PowerParams(int power)
        {
            Power = power;
        }

        /// <summary>
        /// Reads the power from bytes 5-6 of the seven bytes that follow the page number, as in the
        /// target power page and its echo in the command status page.
        /// </summary>
        public PowerParams(byte[] data)
        {
            if (data == null || data.Length != Size)
            {
                throw new ArgumentException($"{nameof(data)} must be {Size} bytes long");
            }

            Power = BitConvertHelper.ToUInt16(data, 5) / 4;
        }

        protected override byte[] GenerateBytes()
        {
            var raw = (ushort) Math.Max(0, Math.Min(ushort.MaxValue, Power * 4));
            return new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, (byte) (raw & 0xFF), (byte) (raw >> 8) };
        }
    }
}
