namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// ANT+ battery fields: level in percent (0xFF or absent when unknown), fractional voltage in
    /// 1/256 V and a descriptive byte whose low nibble is the coarse voltage (0x0F when unknown) and
    /// bits 4-6 the battery status.
    /// </summary>
    public class BatteryStatus
    {
        private const byte InvalidLevel = 0xFF;
        private const byte InvalidCoarseVoltage = 0x0F;

        public BatteryStatus(byte? level, byte fractionalVoltage, byte descriptive)
        {
            BatteryLevel = level.HasValue && level.Value != InvalidLevel ? level : null;
            Status = (byte) ((descriptive >> 4) & 0x07);
            var coarse = (byte) (descriptive & 0x0F);
            Voltage = coarse != InvalidCoarseVoltage ? (double?) (coarse + fractionalVoltage / 256.0) : null;
        }

        public byte? BatteryLevel { get; }

        /// <summary>
        /// 1 new, 2 good, 3 ok, 4 low, 5 critical, 7 invalid.
        /// </summary>
        public byte Status { get; }

        public double? Voltage { get; }
    }
}
