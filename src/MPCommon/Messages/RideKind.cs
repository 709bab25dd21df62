namespace MPCommon.Messages
{
    /// <summary>
    /// What a room is for: riding a route, or an online race or group ride.
    /// </summary>
    public enum RideKind : short
    {
        Route,
        OnlineRace
    }
}
