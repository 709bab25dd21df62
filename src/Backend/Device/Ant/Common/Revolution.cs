namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// A cumulative revolution count and the time of its last event, both rolling over, as sent by
    /// speed and cadence sensors (time in 1/1024 s).
    /// </summary>
    public class Revolution
    {
        public ushort RawTime { get; set; }
        public ushort Count { get; set; }
    }
}
