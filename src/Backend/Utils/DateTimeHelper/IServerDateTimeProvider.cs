/*
 * Server UTC time, plus whether it has been synchronized.
 */
using System;

namespace Sydenor.Backend.Utils.DateTimeHelper
{
    public interface IServerDateTimeProvider
    {
        DateTime ServerTimeUtc { get; }
        bool ServerTimeSynchronized { get; }
    }
}
