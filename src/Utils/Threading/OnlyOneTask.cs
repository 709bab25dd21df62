/*
 * Lets concurrent callers share one running instance of an async operation. The first call starts
 * it, and later calls get the same task until it finishes. Completion in any state clears the
 * slot, so the next call starts a fresh run. All reads and writes of the slot happen under one
 * lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Utils.Threading
{
    public class OnlyOneTask<T>
    {
        private readonly Func<CancellationToken, Task<T>> taskFunc;

        private Task<T> task;

        private readonly object taskLock = new object();

        public OnlyOneTask(Func<Task<T>> taskFunc)
        {
            if (taskFunc == null)
                throw new ArgumentNullException("taskFunc");

            // The adapter ignores the token, so a token passed to GetOrInvokeAsync has no effect
            // on tasks built from this constructor.
            this.taskFunc = (token) => taskFunc();
        }

        public OnlyOneTask(Func<CancellationToken, Task<T>> taskFunc)
        {
            this.taskFunc = taskFunc ?? throw new ArgumentNullException("taskFunc");
        }

        public Task<T> GetOrInvokeAsync()
        {
            return GetOrInvokeAsync(CancellationToken.None);
        }

        public async Task AwaitIfRunningAsync()
        {
            var task = Get();
            if (task != null)
            {
                // Awaiting rethrows the shared task's exception or cancellation to this caller.
                await task;
            }
        }

        public Task<T> GetOrInvokeAsync(CancellationToken ct)
        {
            lock (taskLock)
            {
                // A caller joining a running task gets it whatever its own token is; only the
                // first caller's token reaches taskFunc.
                if (task != null)
                {
                    return task;
                }

                task = taskFunc(ct);
                // The continuation gets CancellationToken.None, so the slot is cleared no matter
                // what happens to the caller's token.
                task.ContinueWith(TaskFinished, CancellationToken.None);

                return task;
            }
        }

        public Task<T> Get()
        {
            lock (taskLock)
            {
                return task;
            }
        }

        private void TaskFinished(Task<T> t)
        {
            lock (taskLock)
            {
                task = null;
            }
        }
    }
}
