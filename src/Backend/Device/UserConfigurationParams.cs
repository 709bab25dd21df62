using System;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Rider and bike data for the trainer's own physics. The bytes are the seven data bytes of the
    /// ANT+ FE user configuration page (0x37): user weight (0.01 kg, little-endian), a reserved
    /// 0xFF, the wheel diameter offset in mm (low nibble) with the low nibble of the 12-bit bike
    /// weight (0.05 kg units), the high byte of the bike weight, the wheel diameter in cm and the
    /// gear ratio (0.03 units, 0 for none).
    /// </summary>
    public class UserConfigurationParams : BaseParams
    {
        public double UserWeight { get; }

        public double BikeWeight { get; }

        /// <summary>
        /// Wheel diameter in metres, from the environment's circumference.
        /// </summary>
        public double WheelDiameter { get; }

        public double? GearRatio { get; }

        public UserConfigurationParams(IDeviceEnvironment environment, double? gearRatio = null)
        {
            UserWeight = environment.UserWeight;
            BikeWeight = environment.BikeWeight;
            WheelDiameter = environment.WheelCircumference / Math.PI;
            GearRatio = gearRatio;
        }

        public string ToLogString()
        {
            return $"user weight: {UserWeight} kg, bike weight: {BikeWeight} kg, wheel diameter: {WheelDiameter:0.000} m, gear ratio: {GearRatio?.ToString() ?? "none"}";
        }

        protected override byte[] GenerateBytes()
        {
            var userWeight = (ushort) Math.Max(0, Math.Min(ushort.MaxValue - 1, Math.Round(UserWeight / 0.01)));
            var bikeWeight = (int) Math.Max(0, Math.Min(0xFFE, Math.Round(BikeWeight / 0.05)));
            var diameterMm = (int) Math.Round(WheelDiameter * 1000);
            var diameterCm = Math.Min(254, diameterMm / 10);
            var diameterOffset = diameterMm - diameterCm * 10;
            var gear = GearRatio.HasValue ? (byte) Math.Max(1, Math.Min(255, Math.Round(GearRatio.Value / 0.03))) : (byte) 0;

            return new byte[]
            {
                (byte) (userWeight & 0xFF),
                (byte) (userWeight >> 8),
                0xFF,
                (byte) ((diameterOffset & 0x0F) | ((bikeWeight & 0x0F) << 4)),
                (byte) (bikeWeight >> 4),
                (byte) diameterCm,
                gear
            };
        }
    }
}
