using System;
using System.Threading.Tasks;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Waiting on tasks: blocking waits that rethrow the task's own exception (not wrapped in an
    /// AggregateException), and waits with a time limit.
    /// </summary>
    public static class TaskExtensions
    {
        public static void WaitAndUnwrapException(this Task task)
        {
            task.GetAwaiter().GetResult();
        }

        public static T WaitAndUnwrapException<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The task's result if it finishes within the timeout; otherwise a TimeoutException, or
        /// the default value when throwOnTimeout is false (the task itself runs on).
        /// </summary>
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout, bool throwOnTimeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false) == task)
            {
                return await task.ConfigureAwait(false);
            }

            if (throwOnTimeout)
            {
                throw new TimeoutException($"The task did not finish within {timeout}");
            }

            return default;
        }
    }
}
