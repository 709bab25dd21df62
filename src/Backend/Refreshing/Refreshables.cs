/*
 * Keeps the list of refreshables and refreshes them one after another, awaiting each. A
 * refreshable that throws ObjectDisposedException or a non-transient error is dropped for good,
 * while a transient error leaves it in place for the next run. The network checking manager comes
 * from the constructor or the IoC container and decides when HTTP failures count as transient.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.NetworkChecking;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.Refreshing
{
    public class Refreshables
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly List<IRefreshable> refreshables = new List<IRefreshable>();
        private readonly INetworkCheckingManager networkCheckingManager;
        
        public Refreshables(INetworkCheckingManager networkCheckingManager = null)
        {
            this.networkCheckingManager = networkCheckingManager ?? IoC.Get<INetworkCheckingManager>();
        }

        public void Register(IRefreshable obj)
        {
            refreshables.Add(obj);
        }
                
        public async Task Run()
        {
            // An indexed loop instead of foreach, since items are removed during iteration.
            for (int i = 0; i < refreshables.Count; ++i)
            {
                IRefreshable r = refreshables[i];
                try
                {
                    await r.RefreshAsync();
                }
                catch (ObjectDisposedException ex)
                {
                    Log.Info(ex, $"Refreshable disposed, disabling {refreshables[i]}");
                    refreshables.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the next item from being skipped: with A,
                    // B, C and B removed at index 1, i goes to 0 and the loop increment lands on C
                    // at index 1.
                    --i;
                }
                catch (Exception ex)
                {
                    if (IsTransient(ex))
                    {
                        Log.Debug(ex, "Items: {0} throw exception, but it can be still refreshed", refreshables[i]);
                        continue;
                    }
                    
                    Log.Error(ex, $"Refresh error, disabling {refreshables[i]}");
                    refreshables.RemoveAt(i);
                    --i;
                }
            }
        }

        private bool IsTransient(Exception ex)
        {
            switch (ex)
            {
                case TimeoutException _:
                    return true;
                case HttpRequestException _:
                    // An HTTP failure is transient only while the network is reported
                    // disconnected; with a connection, the item is treated as broken and dropped.
                    return !networkCheckingManager.CurrentStatus.IsNetworkConnected;
            }
            return false;
        }

        public int ItemsCount => refreshables.Count;
    }
}
