/*
 * Thrown when server time is read before any successful synchronization.
 */
using System;

namespace Sydenor.Backend.Event
{
    public class RaceTimeNotSynchronizedException : Exception
    {
        public RaceTimeNotSynchronizedException(string message) : base(message)
        {
        }
    }
}
