using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// General FE data page (0x10): speed in bytes 4-5 (0.001 m/s, 0xFFFF invalid) and heart rate in
    /// byte 6 (0xFF invalid).
    /// </summary>
    public class GeneralFeDataPageValue : FeDataPageValue
    {
        private const ushort InvalidSpeed = 0xFFFF;
        private const byte InvalidHeartRate = 0xFF;

        public GeneralFeDataPageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.GeneralFeDataPage0X10);

            var speed = BitConvertHelper.ToUInt16(data, 4);
            Speed = speed != InvalidSpeed ? (double?) (speed * 0.001) : null;
            HeartRate = data[6] != InvalidHeartRate ? (byte?) data[6] : null;
        }

        /// <summary>
        /// Metres per second.
        /// </summary>
        public double? Speed { get; }

        public byte? HeartRate { get; }
    }
}
