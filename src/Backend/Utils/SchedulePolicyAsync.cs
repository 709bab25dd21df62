using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// A schedule policy whose action is asynchronous; the next run is set when the action's task
    /// completes.
    /// </summary>
    public class SchedulePolicyAsync : SchedulePolicy
    {
        private readonly Func<CancellationToken, Task<ScheduledActionResult>> action;

        public SchedulePolicyAsync(int intervalSeconds, Func<CancellationToken, Task<ScheduledActionResult>> action)
            : base(intervalSeconds)
        {
            this.action = action;
        }

        /// <summary>
        /// Runs the action if its time has come, and schedules the next run from its result.
        /// </summary>
        public async Task RunIfScheduled(CancellationToken token = default)
        {
            if (!TryTakeRun())
            {
                return;
            }
            ScheduledActionResult result;
            try
            {
                result = await action(token);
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
