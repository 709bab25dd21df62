using System;
using System.Threading.Tasks;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Waiting for a task at most a given time.
    /// </summary>
    public static class TaskTimeoutExtension
    {
        /// <summary>
        /// The task's result if it completes within the timeout; otherwise a TimeoutException, or
        /// default when throwOnTimeout is false. The task itself keeps running.
        /// </summary>
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout, bool throwOnTimeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false) == task)
            {
                return await task.ConfigureAwait(false);
            }
            if (throwOnTimeout)
            {
                throw new TimeoutException($"The task did not complete within {timeout}.");
            }
            return default;
        }
    }
}
