using System;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// A schedule policy whose action runs synchronously on the caller's thread.
    /// </summary>
    public class SchedulePolicySync : SchedulePolicy
    {
        private readonly Func<ScheduledActionResult> action;

        public SchedulePolicySync(int intervalSeconds, Func<ScheduledActionResult> action) : base(intervalSeconds)
        {
            this.action = action;
        }

        /// <summary>
        /// Runs the action if its time has come, and schedules the next run from its result.
        /// </summary>
        public void RunIfScheduled()
        {
            if (!TryTakeRun())
            {
                return;
            }
            ScheduledActionResult result;
            try
            {
                result = action();
            }
            catch
            {
                ApplyFailure();
                throw;
            }
            Apply(result);
        }
    }
}
