using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Stationary bike data page (0x15): cadence in byte 5 (0xFF invalid) and the 12-bit
    /// instantaneous power in byte 6 and the low nibble of byte 7 (0xFFF invalid).
    /// </summary>
    public class LegacyStationaryBikeFePageValue : FeDataPageValue
    {
        private const byte InvalidCadence = 0xFF;
        private const ushort InvalidPower = 0xFFF;

        public LegacyStationaryBikeFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.SpecificStationaryBikePage0X15);

            Cadence = data[5] != InvalidCadence ? (byte?) data[5] : null;
            var power = BitConvertHelper.ToUInt12(data, 6);
            InstantPower = power != InvalidPower ? (int?) power : null;
        }

        public byte? Cadence { get; }

        public int? InstantPower { get; }
    }
}
