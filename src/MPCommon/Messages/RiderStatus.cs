namespace MPCommon.Messages
{
    /// <summary>
    /// State of a rider in a room, sent as one byte.
    /// </summary>
    public enum RiderStatus : byte
    {
        Unknown,
        Registered,
        Prepared,
        Waiting,
        Running,
        Paused,
        Finished,
        Dnf,
        Dns,
        Disconnected
    }
}
