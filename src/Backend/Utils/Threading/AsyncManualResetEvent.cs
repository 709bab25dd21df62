using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils.Threading
{
    /// <summary>
    /// A manual-reset event that is awaited instead of blocking: once Set, every current and future
    /// WaitAsync completes until the event is reset.
    /// </summary>
    public class AsyncManualResetEvent
    {
        private volatile TaskCompletionSource<bool> completion;

        public AsyncManualResetEvent(bool initialState)
        {
            completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (initialState)
            {
                completion.TrySetResult(true);
            }
        }

        /// <summary>
        /// Completes when the event is set; already complete if it is set now.
        /// </summary>
        public Task WaitAsync()
        {
            return completion.Task;
        }

        /// <summary>
        /// Releases all waiters; setting an already set event does nothing.
        /// </summary>
        public void Set()
        {
            completion.TrySetResult(true);
        }
    }
}
