namespace MPCommon.Messages
{
    /// <summary>
    /// The ride mode a rider rides in, sent as one byte.
    /// </summary>
    public enum MpRideMode : byte
    {
        Unset,
        JustRide,
        TimeTrial
    }
}
