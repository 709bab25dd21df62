using System;
using System.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.Utils.Threading
{
    /// <summary>
    /// Wraps a timer callback so that an exception thrown by it is logged instead of tearing down
    /// the timer thread. Converts implicitly to <see cref="System.Threading.TimerCallback"/>.
    /// </summary>
    public class TimerCallbackMonitor
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger(typeof(TimerCallbackMonitor));

        private readonly TimerCallback callback;

        public TimerCallbackMonitor(TimerCallback callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// The callback to hand to a <see cref="Timer"/>.
        /// </summary>
        public TimerCallback TimerCallback => OnTimer;

        public static implicit operator TimerCallback(TimerCallbackMonitor monitor)
        {
            return monitor.TimerCallback;
        }

        protected virtual void OnTimer(object state)
        {
            Invoke(state);
        }

        protected void Invoke(object state)
        {
            try
            {
                callback(state);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Timer callback failed");
            }
        }
    }

    /// <summary>
    /// A <see cref="TimerCallbackMonitor"/> whose callback runs on the thread that created it (the
    /// UI thread), posted through that thread's synchronization context; without a context it runs
    /// on the timer thread.
    /// </summary>
    public class UITimerCallbackMonitor : TimerCallbackMonitor
    {
        private readonly SynchronizationContext context;

        public UITimerCallbackMonitor(TimerCallback callback) : base(callback)
        {
            context = SynchronizationContext.Current;
        }

        protected override void OnTimer(object state)
        {
            if (context == null)
            {
                Invoke(state);
                return;
            }
            context.Post(Invoke, state);
        }
    }
}
