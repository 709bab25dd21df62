namespace MPCommon
{
    /// <summary>
    /// Connection state of a multiplayer client, raised through Client.StateChanged.
    /// </summary>
    public enum ClientState
    {
        Disconnected,
        Connecting,
        Connected,
        ServerRefusedOldClient,
        ServerRefusedRiderAlreadyConnected,
        Banned,
        DisconnectedByNetwork,
        DisconnectedByClient
    }
}
