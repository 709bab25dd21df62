using System.Threading.Tasks;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Blocking waits on tasks that rethrow the task's own exception (not wrapped in an
    /// AggregateException).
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
    }
}
