/*
 * Reconnect retry policy with linearly growing delays: 0, 500, 1000 ... 4500 ms for ten attempts,
 * then null to stop. The counter lives in the instance and is never reset.
 */
using System;
using BestHTTP.SignalRCore;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public class CompAppRetryPolicy : IRetryPolicy
    {
        private const int MaxCount = 10;
        
        private TimeSpan delay = TimeSpan.FromMilliseconds(500);
        private int count;

        public TimeSpan? GetNextRetryDelay(RetryContext context)
        {
            if (count >= MaxCount)
            {
                return null;
            }
            
            count++;
            return new TimeSpan(delay.Ticks * (count - 1));
        }
    }
}
