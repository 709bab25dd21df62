namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Event count (rolls over at 256) and accumulated power in watts (rolls over at 65536) of a
    /// power or trainer page.
    /// </summary>
    public class AccumulatedPower
    {
        public AccumulatedPower(byte eventCount, ushort value)
        {
            EventCount = eventCount;
            Value = value;
        }

        public byte EventCount { get; }

        public ushort Value { get; }
    }
}
