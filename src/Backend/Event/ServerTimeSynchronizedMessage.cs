/*
 * Carries the measured NTP offset, published after a synchronization succeeds.
 */
using System;

namespace Sydenor.Backend.Event
{
    public class ServerTimeSynchronizedMessage
    {
        public TimeSpan Offset { get; }

        public ServerTimeSynchronizedMessage(TimeSpan offset)
        {
            Offset = offset;
        }
    }
}
