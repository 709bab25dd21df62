namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Average power between consecutive pages: the rise of the accumulated power divided by the
    /// rise of the event count, both taken with rollover.
    /// </summary>
    public class AccumulatedPowerComputation
    {
        private AccumulatedPower last;

        public double? Power { get; private set; }

        /// <summary>
        /// True when a new power was computed; false for the first page, a repeated event count or
        /// a page without valid power.
        /// </summary>
        public bool Process(AccumulatedPower value)
        {
            if (value == null)
            {
                return false;
            }

            if (last == null)
            {
                last = value;
                return false;
            }

            var events = (value.EventCount - last.EventCount + 256) % 256;
            if (events == 0)
            {
                return false;
            }

            var power = (value.Value - last.Value + 65536) % 65536;
            last = value;
            Power = (double) power / events;
            return true;
        }
    }
}
