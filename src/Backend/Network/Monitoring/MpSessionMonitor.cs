/*
 * Tracks multiplayer session health from connection events. It counts connects and disconnects,
 * tallies disconnect reasons, keeps the maximum and running average latency, and adds up time
 * spent offline. The connected flag guards every event, so a repeated connect or disconnect is
 * ignored and latency is recorded only while connected. Clock timestamps are stored as TimeSpan
 * values, and TimeSpan.Zero means no timestamp is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Caliburn.Micro;
using LiteNetLib;
using MPCommon.Monitoring;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Network.Monitoring
{
    public class MpSessionMonitor : IMpSessionMonitor
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private readonly IClock clock;
        
        public int SuccessfulConnectCount { get; private set; }
        
        public int DisconnectCount { get; private set; }
        
        public int MaxLatency { get; private set; }
        
        public double AvgLatency { get; private set; }
        
        private int latencyCount;

        private readonly ConcurrentDictionary<DisconnectReason, int> disconnectReasons =
            new ConcurrentDictionary<DisconnectReason, int>();

        /// <summary>
        /// While disconnected, adds the open interval to the stored sum. For example, with 15 s
        /// stored, a disconnect at 28 s and a read at 30 s, it returns 17 s. If no timestamp exists
        /// yet, the first read stamps the current time, so reading this property can change state.
        /// </summary>
        public TimeSpan TotalOfflineTime
        {
            get
            {
                if (connected)
                {
                    return sumOfflineTime;
                }

                var now = clock.Now;
                if (disconnectionTime == TimeSpan.Zero)
                {
                    disconnectionTime = now;
                }

                return sumOfflineTime.Add(now - disconnectionTime);
            }
        }

        private TimeSpan sumOfflineTime = TimeSpan.Zero;

        private TimeSpan disconnectionTime = TimeSpan.Zero;

        private bool connected = false;

        /// <summary>
        /// Returns a new copy on each access, so callers cannot change the stored counts.
        /// </summary>
        public Dictionary<DisconnectReason, int> DisconnectReasons => new Dictionary<DisconnectReason, int>(disconnectReasons);

        private static bool Debug => Log.IsDebugEnabled;

        public MpSessionMonitor()
        {
            clock = IoC.Get<IClock>();
            if (clock == null)
            {
                throw new ArgumentException("IClock is null in MpSessionMonitor.");
            }
        }

        public void OnLatency(int latency)
        {
            if (!connected)
            {
                return;
            }
            
            // A MaxLatency of 0 means no sample has been taken yet, so the first reading always
            // sets it.
            if (MaxLatency == 0 || latency > MaxLatency)
            {
                MaxLatency = latency;
            }

            // Incremental mean: with an average of 100 after one sample, a reading of 130 gives
            // 100 + 30 / 2 = 115.
            AvgLatency += (latency - AvgLatency) / (latencyCount + 1);
            latencyCount++;

            if (Debug)
            {
                Log.Debug($"MpSession monitor - OnLatency latency:{latency}-avg:{AvgLatency}");
            }
        }

        public void OnDisconnect(DisconnectInfo disconnectInfo)
        {
            if (!connected)
            {
                return;
            }

            DisconnectCount++;

            var now = clock.Now;
            // Past the guard, connected is true, so this always stamps the current time and the
            // span added next is zero. Offline time is then counted from this stamp by OnConnect
            // or by the getter.
            if (disconnectionTime == TimeSpan.Zero || connected)
            {
                disconnectionTime = now;
            }

            sumOfflineTime = sumOfflineTime.Add(now - disconnectionTime);
            disconnectionTime = now;

            connected = false;

            disconnectReasons.AddOrUpdate(disconnectInfo.Reason, 1, (_, oldValue) => oldValue + 1);

            if (Debug)
            {
                Log.Debug($"MpSession monitor - OnDisconnect FailCount:{DisconnectCount}-time:{TotalOfflineTime}-disconnectInfo:{DisconnectReasons}");
            }
        }

        public void OnConnect()
        {
            if (connected)
            {
                return;
            }
            
            if (disconnectionTime != TimeSpan.Zero)
            {
                sumOfflineTime = sumOfflineTime.Add(clock.Now - disconnectionTime);
            }

            connected = true;

            SuccessfulConnectCount++;

            if (Debug)
            {
                Log.Debug($"MpSession monitor - OnConnect SuccessCount:{SuccessfulConnectCount}");
            }
        }
    }
}
