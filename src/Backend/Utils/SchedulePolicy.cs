using System;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Keeps the time of an action's next run on the app clock. A new policy is due at once; after
    /// each run the next one is set from the action's result: the interval, the result's own
    /// delay, or no further run when the result stops the schedule.
    /// </summary>
    public abstract class SchedulePolicy
    {
        private readonly int intervalSeconds;
        private readonly object sync = new object();

        /// <summary>
        /// Clock time of the next run; null when no run is scheduled.
        /// </summary>
        private TimeSpan? nextRun;

        protected SchedulePolicy(int intervalSeconds)
        {
            this.intervalSeconds = intervalSeconds;
            nextRun = Clock.Now;
        }

        /// <summary>
        /// Schedules the next run after the given seconds; without an argument the next check runs it.
        /// </summary>
        public void ScheduleNextRun(int seconds = 0)
        {
            lock (sync)
            {
                nextRun = Clock.Now + TimeSpan.FromSeconds(seconds);
            }
        }

        /// <summary>
        /// Cancels the scheduled run; nothing runs until ScheduleNextRun is called.
        /// </summary>
        public void ScheduleNotRun()
        {
            lock (sync)
            {
                nextRun = null;
            }
        }

        /// <summary>
        /// Takes the due run, so that a second check during the run does not start it again; the
        /// run's result sets the next one.
        /// </summary>
        protected bool TryTakeRun()
        {
            lock (sync)
            {
                if (!nextRun.HasValue || Clock.Now < nextRun.Value)
                {
                    return false;
                }
                nextRun = null;
                return true;
            }
        }

        protected void Apply(ScheduledActionResult result)
        {
            if (result == null || result.StopScheduler)
            {
                return;
            }
            ScheduleNextRun(result.NextRunSeconds ?? intervalSeconds);
        }

        /// <summary>
        /// A run that threw is tried again after the interval.
        /// </summary>
        protected void ApplyFailure()
        {
            ScheduleNextRun(intervalSeconds);
        }
    }
}
