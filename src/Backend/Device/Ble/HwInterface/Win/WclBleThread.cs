using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    /// <summary>
    /// A worker thread that owns native BLE objects: it sets them up, runs queued actions one by
    /// one in an alertable wait (so the plugin's APC callbacks reach this thread), and cleans
    /// them up when stopped.
    /// </summary>
    internal abstract class WclBleThread
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// How long one alertable wait lasts when no action is queued.
        /// </summary>
        private const uint IdleWaitMs = 10;

        private readonly Queue<Action> actions = new Queue<Action>();
        private readonly object locker = new object();
        private readonly ManualResetEventSlim setUpDone = new ManualResetEventSlim(false);
        private Thread thread;
        private volatile bool running;
        private volatile bool terminating;

        /// <summary>
        /// True once Stop was called; the worker finishes its current action and cleans up.
        /// </summary>
        protected bool IsTerminating => terminating;

        /// <summary>
        /// True from the end of set-up until the worker leaves its loop to clean up.
        /// </summary>
        public bool IsRunning => running;

        /// <summary>
        /// True while the worker is set up and not stopping, i.e. queued actions will run.
        /// </summary>
        public bool CanLoadWork => running && !terminating;

        /// <summary>
        /// Starts the worker and returns once it is set up and takes work; a worker runs once and
        /// cannot be restarted.
        /// </summary>
        public void Start()
        {
            lock (locker)
            {
                if (thread != null)
                {
                    return;
                }
                thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
                thread.Start();
            }
            setUpDone.Wait();
        }

        /// <summary>
        /// Asks the worker to stop and waits until it has cleaned up, unless called on the worker
        /// itself.
        /// </summary>
        public void Stop()
        {
            Thread worker;
            lock (locker)
            {
                terminating = true;
                worker = thread;
            }
            if (worker != null && worker != Thread.CurrentThread)
            {
                worker.Join();
            }
        }

        /// <summary>
        /// Queues an action for the worker; false when the worker cannot take work.
        /// </summary>
        protected bool EnqueueAction(Action action)
        {
            lock (locker)
            {
                if (!CanLoadWork)
                {
                    return false;
                }
                actions.Enqueue(action);
                return true;
            }
        }

        /// <summary>
        /// Drops every queued action that has not started.
        /// </summary>
        protected void ClearActionQueue()
        {
            lock (locker)
            {
                actions.Clear();
            }
        }

        /// <summary>
        /// Runs the plugin callbacks already queued to this thread.
        /// </summary>
        protected void ProcessPendingAPCMessages()
        {
            WclAlertableWait.FlushApc();
        }

        protected abstract void SetUpWorkerThread();

        protected abstract void CleanUpWorkerThread();

        private void Run()
        {
            try
            {
                SetUpWorkerThread();
                running = true;
            }
            finally
            {
                setUpDone.Set();
            }
            while (!terminating)
            {
                Action action = null;
                lock (locker)
                {
                    if (actions.Count > 0)
                    {
                        action = actions.Dequeue();
                    }
                }
                if (action == null)
                {
                    WclAlertableWait.Wait(new IntPtr[0], 0, IdleWaitMs);
                    continue;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error(e, "BLE worker action failed");
                }
            }
            running = false;
            ClearActionQueue();
            CleanUpWorkerThread();
        }
    }
}
