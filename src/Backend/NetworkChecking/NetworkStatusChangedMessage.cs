/*
 * Carries a new network checking status to event aggregator subscribers when
 * NetworkCheckingManager changes it.
 */
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking
{
    public class NetworkStatusChangedMessage
    {
        public NetworkCheckingStatus Status { get; }

        public NetworkStatusChangedMessage(NetworkCheckingStatus status)
        {
            Status = status;
        }
    }
}
