/*
 * Runs all registered refreshables every two seconds on the UI thread. The timer fires from the
 * first Start onward. A ManualResetEventSlim acts as a gate, so a tick that arrives while the
 * previous run is still awaiting is dropped instead of stacking up. Dispose stops the timer, and
 * Start does nothing afterwards.
 */
using System;
using System.Threading;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Refreshing
{
    [UsedImplicitly]
    public class RefreshManager : IDisposable
    {
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(2);
            
        private readonly Timer timer;
        private bool isDisposed;
        private readonly Refreshables refreshables = new Refreshables();
        private readonly ManualResetEventSlim mre = new ManualResetEventSlim(true);
            
        public RefreshManager()
        {
            timer = new Timer(new TimerCallbackMonitor(TimerTick));
        }

        public void Start()
        {
            if (isDisposed)
            {
                return;
            }
                
            // A zero due time runs the first refresh at once; calling Start again restarts the
            // schedule.
            timer.Change(TimeSpan.Zero, Period);
        }

        public void Register(IRefreshable obj)
        {
            refreshables.Register(obj);
        }

        private void TimerTick(object state)
        {
            // Wait(0) returns at once; false means a run is still in progress, so this tick is
            // skipped.
            if (!mre.Wait(0))
            {
                return;
            }

            mre.Reset();
            Execute.BeginOnUIThread(async () =>
            {
                try
                {
                    await refreshables.Run();
                }
                finally
                {
                    // Reopening the gate in finally keeps later ticks running even when a run
                    // throws.
                    mre.Set();
                }
            });
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            timer.Dispose();
            mre.Dispose();
            isDisposed = true;
        }
    }
}
