using System;

namespace Sydenor.Backend.Utils.DateTimeHelper
{
    /// <summary>
    /// The device's current time, in UTC.
    /// </summary>
    public class RealDateTimeProvider : ICurrentDateTimeProvider
    {
        public DateTime GetNow()
        {
            return DateTime.UtcNow;
        }

        public long UnixTimeMilliseconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
