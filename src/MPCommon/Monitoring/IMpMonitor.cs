using LiteNetLib;

namespace MPCommon.Monitoring
{
    /// <summary>
    /// Told by the client of each connect, disconnect and latency update.
    /// </summary>
    public interface IMpMonitor
    {
        void OnConnect();
        void OnDisconnect(DisconnectInfo disconnectInfo);
        void OnLatency(int latency);
    }
}
