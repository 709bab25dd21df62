// Stand-in for the Unity engine: the SynchronizationContext of the main thread, run by the frame loop.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Queues work posted from any thread and runs it on the loop's thread once per frame, so await and
    /// TaskScheduler.FromCurrentSynchronizationContext() come back to the main thread.
    /// </summary>
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<WorkItem> queue = new ConcurrentQueue<WorkItem>();
        private readonly int threadId;

        private UnitySynchronizationContext(int threadId)
        {
            this.threadId = threadId;
        }

        /// <summary>The context of the loop's thread, once installed.</summary>
        internal static UnitySynchronizationContext Main { get; private set; }

        /// <summary>Installs the context on the calling thread, which becomes the main thread.</summary>
        internal static void Install()
        {
            Main = new UnitySynchronizationContext(Thread.CurrentThread.ManagedThreadId);
            SetSynchronizationContext(Main);
        }

        internal bool IsMainThread => Thread.CurrentThread.ManagedThreadId == threadId;

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Enqueue(new WorkItem(d, state, null));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                queue.Enqueue(new WorkItem(d, state, done));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the work queued before this call; work posted meanwhile waits for the next frame.</summary>
        internal void RunPending()
        {
            var count = queue.Count;
            for (var i = 0; i < count && queue.TryDequeue(out var item); i++)
            {
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    item.Done?.Set();
                }
            }
        }

        private readonly struct WorkItem
        {
            public readonly SendOrPostCallback Callback;
            public readonly object State;
            public readonly ManualResetEventSlim Done;

            public WorkItem(SendOrPostCallback callback, object state, ManualResetEventSlim done)
            {
                Callback = callback;
                State = state;
                Done = done;
            }
        }
    }
}
