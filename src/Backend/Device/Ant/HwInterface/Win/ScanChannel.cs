/*
 * Opens the background scan channel in its constructor, setting type, channel id, frequency,
 * period and search timeouts before opening, and throws ANT_Exception if opening fails. Each
 * response is forwarded under the device id read from that message's extended data.
 */
using ANT_Managed_Library;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win
{
  public class ScanChannel : BaseAntChannel
  {
    /// <summary>
    /// Opens initial channel after startup
    /// </summary>
    public ScanChannel(ANT_Device device, ChannelConfiguration config) : base(device, config)
    {
      var channelType = (ANT_ReferenceLibrary.ChannelType)config.ChannelType;
      var extType = (ANT_ReferenceLibrary.ChannelTypeExtended)config.ChannelTypeExtended;
      channel.assignChannelExt(channelType, config.Network, extType, 33);
      channel.setChannelID(config.DeviceNumber, config.PairingEnabled, config.DeviceTypeId, config.TransmissionTypeId, 33);
      channel.setChannelFreq(config.RadioFreq, 33);
      channel.setChannelPeriod(config.ChannelPeriod, 33);
      channel.setLowPrioritySearchTimeout(255, 33);
      channel.setChannelSearchTimeout(255, 33);
      // Throwing here makes DoStartScan return false, and no entry is stored for the scan.
      if (!channel.openChannel(33))
      {
        throw new ANT_Managed_Library.ANT_Exception($"Unable to open Scan {nameof(ScanChannel)}");
      }
    }

    protected override void DoDispose()
    {
      // Closed and unassigned here, so the number is free for a new scan on the next start.
      channel?.closeChannel();
      channel?.unassignChannel();
      // The base then clears listeners, closes again and disposes the library channel.
      base.DoDispose();
    }

    protected override void DoInvokeResponse(AntResponse response)
    {
      // The id comes from the message itself, not from Config, so each message is tied to the
      // device that sent it.
      SafeInvoke(channelResponseEvent, response.GetDeviceIdFromExt(), response);
    }
  }
}
