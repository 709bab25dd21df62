namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// What a scheduled action reports back to its schedule policy: whether it succeeded, whether
    /// the schedule stops, and an optional delay in seconds that replaces the policy's interval for
    /// the next run.
    /// </summary>
    public class ScheduledActionResult
    {
        public ScheduledActionResult(bool success, bool stopScheduler, int? nextRunSeconds)
        {
            Success = success;
            StopScheduler = stopScheduler;
            NextRunSeconds = nextRunSeconds;
        }

        public bool Success { get; }

        public bool StopScheduler { get; }

        /// <summary>
        /// Seconds until the next run; null means the policy's own interval.
        /// </summary>
        public int? NextRunSeconds { get; }
    }

    /// <summary>
    /// The results a scheduled action returns.
    /// </summary>
    public static class ScheduledActionResultFactory
    {
        /// <summary>
        /// Done; the next run comes after the policy's interval.
        /// </summary>
        public static ScheduledActionResult Successful { get; } = new ScheduledActionResult(true, false, null);

        /// <summary>
        /// Done; nothing more is scheduled until someone schedules a run again.
        /// </summary>
        public static ScheduledActionResult SuccessfulStopScheduler { get; } = new ScheduledActionResult(true, true, null);

        /// <summary>
        /// Failed; the next try comes after the policy's interval.
        /// </summary>
        public static ScheduledActionResult Failed { get; } = new ScheduledActionResult(false, false, null);

        public static ScheduledActionResult SuccessWithCustomSchedule(int nextRunSeconds)
        {
            return new ScheduledActionResult(true, false, nextRunSeconds);
        }

        public static ScheduledActionResult FailedWithCustomSchedule(int nextRunSeconds)
        {
            return new ScheduledActionResult(false, false, nextRunSeconds);
        }
    }
}
