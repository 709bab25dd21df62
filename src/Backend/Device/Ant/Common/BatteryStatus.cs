namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// ANT+ battery fields. Only the level in percent is kept; 0xFF or an absent level means it is
    /// not known.
    /// </summary>
    public class BatteryStatus
    {
        private const byte InvalidLevel = 0xFF;

        /// <summary>
        /// The voltage bytes are accepted for the page layout but not kept.
        /// </summary>
        public BatteryStatus(byte? level, byte fractionalVoltage, byte descriptive)
        {
            BatteryLevel = level.HasValue && level.Value != InvalidLevel ? level : null;
        }

        public byte? BatteryLevel { get; }
    }
}
