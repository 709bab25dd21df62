/*
 * Immutable snapshot of a network checking state and the moment it was set.
 */
using System;

namespace Sydenor.Backend.NetworkChecking.Model
{
    public readonly struct NetworkCheckingStatus
    {
        public NetworkCheckingStatus(DateTime changedAt, NetworkCheckingStatusType status)
        {
            ChangedAt = changedAt;
            Status = status;
        }
        
        public NetworkCheckingStatus(NetworkCheckingStatusType status)
        {
            // Uses local time, not UTC.
            ChangedAt = DateTime.Now;
            Status = status;
        }
        
        public DateTime ChangedAt { get; }
        public NetworkCheckingStatusType Status { get; }

        /// <summary>
        /// Depends on enum order: ReachableNotConnected and any value ordered above it count as
        /// reachable.
        /// </summary>
        public bool IsNetworkReachable => Status >= NetworkCheckingStatusType.ReachableNotConnected;
        public bool IsNetworkConnected => Status == NetworkCheckingStatusType.Connected;
    }
}
