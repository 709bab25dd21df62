// Stand-in for Caliburn.Micro's Execute (runs actions on the UI thread).
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Caliburn.Micro
{
    /// <summary>
    /// Runs actions on the UI thread, i.e. Unity's main thread, reached through the
    /// SynchronizationContext that the Unity stand-in installs on it (EngineHost.Configure).
    /// Until that context is installed, actions run at once on the calling thread.
    /// </summary>
    public static class Execute
    {
        private static SynchronizationContext UIContext => UnitySynchronizationContext.Main;

        /// <summary>
        /// True on the UI thread, and wherever no UI context is installed.
        /// </summary>
        internal static bool InUIThread
        {
            get
            {
                var context = UnitySynchronizationContext.Main;
                return context == null || context.IsMainThread;
            }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it to finish.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            if (InUIThread)
            {
                action();
                return;
            }

            ExceptionDispatchInfo error = null;
            UIContext.Send(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            }, null);

            error?.Throw();
        }

        /// <summary>
        /// Queues the action to the UI thread without waiting, even when called on it.
        /// </summary>
        public static void BeginOnUIThread(Action action)
        {
            var context = UIContext;
            if (context == null)
            {
                action();
                return;
            }

            context.Post(_ => action(), null);
        }

        /// <summary>
        /// Runs the action on the UI thread: at once when called on it, else queued. The task
        /// completes when the action has run.
        /// </summary>
        public static Task OnUIThreadAsync(Action action)
        {
            if (InUIThread)
            {
                try
                {
                    action();
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
            }

            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            UIContext.Post(_ =>
            {
                try
                {
                    action();
                    completion.SetResult(null);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            }, null);
            return completion.Task;
        }
    }
}
