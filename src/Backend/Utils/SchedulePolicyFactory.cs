using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Creates schedule policies timed by the app clock, due at once and then every interval.
    /// </summary>
    public static class SchedulePolicyFactory
    {
        public static SchedulePolicyAsync ClockSchedulePolicyAsync(int intervalSeconds, Func<CancellationToken, Task<ScheduledActionResult>> action)
        {
            return new SchedulePolicyAsync(intervalSeconds, action);
        }

        public static SchedulePolicySync ClockSchedulePolicySync(int intervalSeconds, Func<ScheduledActionResult> action)
        {
            return new SchedulePolicySync(intervalSeconds, action);
        }
    }
}
