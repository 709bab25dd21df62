using System;
using Sydenor.Backend.Device.Ant.Scan;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    public delegate void AntStateChangedCallback(IAntHwInterface hwInterface, AntState antState);

    public delegate void ChannelResponseCallback(IAntHwInterface hwInterface, AntChannelId channelId, AntResponse response);

    /// <summary>
    /// Called once per data page received on the scan channel.
    /// </summary>
    public delegate void ChannelDiscoveredCallback(IAntHwInterface hwInterface, AntChannelInfo info);

    /// <summary>
    /// A null channel id means the channel could not be opened.
    /// </summary>
    public delegate void ChannelConnectedCallback(IAntHwInterface hwInterface, AntChannelId channelId);

    public delegate void WriteDataCallback(IAntHwInterface hwInterface, AntChannelId channelId, bool success);

    /// <summary>
    /// Platform ANT access: scanning, one channel per connected device and writes to it.
    /// </summary>
    public interface IAntHwInterface : IDisposable
    {
        AntState AntState { get; }

        bool IsDisposed { get; }

        event AntStateChangedCallback AntStateChangedEvent;

        event ChannelResponseCallback ChannelResponseEvent;

        bool StartScan(ChannelDiscoveredCallback callback);

        void StopScan();

        /// <summary>
        /// Null for an empty address.
        /// </summary>
        AntChannelId GetChannelId(string address);

        /// <summary>
        /// Null when the channel could not be opened; the callback fires either way.
        /// </summary>
        ChannelConfiguration ConnectChannel(AntChannelId channelId, ChannelConnectedCallback callback);

        void ReleaseChannel(ChannelConfiguration config);

        bool WriteData(ChannelConfiguration config, byte[] data, WriteDataCallback writeDataCallback = null);
    }
}
