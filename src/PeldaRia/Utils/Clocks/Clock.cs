using System;
using System.Diagnostics;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// The app's monotonic clock: Now is the time elapsed since the clock started (never zero
    /// once read, never going back), for measuring intervals, not for the calendar.
    /// </summary>
    public static class Clock
    {
        private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// This clock as an IClock, for code that takes its clock as a dependency.
        /// </summary>
        public static readonly IClock ClockInstance = new StopwatchClock();

        public static TimeSpan Now => Stopwatch.Elapsed;

        /// <summary>
        /// Time from an earlier <see cref="Now"/> to now.
        /// </summary>
        public static TimeSpan Since(TimeSpan timestamp)
        {
            return Now - timestamp;
        }

        /// <summary>
        /// Seconds from an earlier <see cref="Now"/> to now.
        /// </summary>
        public static double SecondsSince(TimeSpan timestamp)
        {
            return Since(timestamp).TotalSeconds;
        }

        private sealed class StopwatchClock : IClock
        {
            public TimeSpan Now => Clock.Now;
        }
    }
}
