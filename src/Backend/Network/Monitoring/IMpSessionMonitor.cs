/*
 * Connection session statistics built on IMpMonitor: counts of connects and disconnects, a count
 * for each LiteNetLib DisconnectReason, maximum and average latency, and total offline time.
 */
using System;
using System.Collections.Generic;
using LiteNetLib;
using MPCommon.Monitoring;

namespace Sydenor.Backend.Network.Monitoring
{
    public interface IMpSessionMonitor : IMpMonitor
    {
        int SuccessfulConnectCount { get; }
        
        int DisconnectCount { get; }
        
        Dictionary<DisconnectReason, int> DisconnectReasons { get; }
        
        int MaxLatency { get; }
        
        double AvgLatency { get; }
        
        TimeSpan TotalOfflineTime { get; }
    }
}
