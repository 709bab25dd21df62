using System;

namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Revolutions per second from consecutive revolution events whose count and time roll over at
    /// the given maxima. Value is NaN until two different events are seen and while no new event
    /// arrives; it drops to zero once the same event repeats for StoppedAfterRepeats messages.
    /// </summary>
    public class Frequency
    {
        /// <summary>
        /// About three seconds of messages at the 4 Hz ANT+ rate.
        /// </summary>
        private const int StoppedAfterRepeats = 12;

        private readonly int countModulo;
        private readonly int timeModulo;
        private readonly double timeUnitsPerSecond;

        private Revolution last;
        private int repeats;

        public Frequency(int maxCount, int maxTime, double timeUnitsPerSecond)
        {
            countModulo = maxCount + 1;
            timeModulo = maxTime + 1;
            this.timeUnitsPerSecond = timeUnitsPerSecond;
        }

        public double Value { get; private set; } = double.NaN;

        public void AddNew(Revolution revolution)
        {
            if (revolution == null)
            {
                return;
            }

            if (last == null)
            {
                last = revolution;
                Value = double.NaN;
                return;
            }

            var deltaTime = (revolution.RawTime - last.RawTime + timeModulo) % timeModulo;
            var deltaCount = (revolution.Count - last.Count + countModulo) % countModulo;

            if (deltaTime == 0)
            {
                repeats++;
                Value = repeats >= StoppedAfterRepeats ? 0 : double.NaN;
                return;
            }

            repeats = 0;
            last = revolution;
            Value = deltaCount / (deltaTime / timeUnitsPerSecond);
        }
    }
}
