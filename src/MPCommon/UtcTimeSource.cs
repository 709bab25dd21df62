using System;

namespace MPCommon
{
    /// <summary>
    /// The UTC time multiplayer code reads, in one place.
    /// </summary>
    public static class UtcTimeSource
    {
        public static DateTime Now => DateTime.UtcNow;
    }
}
