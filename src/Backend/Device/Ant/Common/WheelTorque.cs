namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Cumulative wheel torque fields: event count and wheel ticks (roll over at 256), wheel period
    /// in 1/2048 s and accumulated torque in 1/32 Nm (roll over at 65536).
    /// </summary>
    public class WheelTorque
    {
        public WheelTorque(byte eventCount, byte wheelTicks, ushort wheelPeriod, ushort accumulatedTorque)
        {
            EventCount = eventCount;
            WheelTicks = wheelTicks;
            WheelPeriod = wheelPeriod;
            AccumulatedTorque = accumulatedTorque;
        }

        public byte EventCount { get; }
        public byte WheelTicks { get; }
        public ushort WheelPeriod { get; }
        public ushort AccumulatedTorque { get; }
    }
}
