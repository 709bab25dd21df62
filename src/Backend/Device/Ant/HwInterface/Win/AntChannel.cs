/*
 * Wraps a library channel that is assigned, given its ID, frequency, period and search timeouts,
 * and then opened, all in the constructor; construction throws ANT_Exception if the channel does
 * not open. Teardown closes and unassigns the channel before base disposal. Responses are
 * forwarded to channelResponseEvent together with the configured channel ID. Acknowledged sends
 * return the library result cast to MessagingReturnCode.
 */
using ANT_Managed_Library;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win {
    /// <summary>
    /// This class is a wrapper around ANT_Managed_Library.ANT_Channel.
    /// </summary>
    public class AntChannel: BaseAntChannel {

        public AntChannel(ANT_Device device, ChannelConfiguration config)
            : base(device, config) {
            // The cast reuses the numeric value of the configuration's channel type as the library
            // channel type.
            var channelType = (ANT_ReferenceLibrary.ChannelType)config.ChannelType;
            channel.assignChannel(channelType, config.Network, 0x21);
            channel.setChannelID(config.DeviceNumber, config.PairingEnabled, config.DeviceTypeId, config.TransmissionTypeId, 0x21);
            channel.setChannelFreq(config.RadioFreq, 0x21);
            channel.setChannelPeriod(config.ChannelPeriod, 0x21);
            channel.setLowPrioritySearchTimeout(0xff, 0x21);
            channel.setChannelSearchTimeout(0xff, 0x21);

            if (!channel.openChannel(0x21)) {
                throw new ANT_Managed_Library.ANT_Exception("Unable to open channel AntChannel");
            }
        }

        protected override void DoDispose() {
            // The channel is closed and unassigned before base teardown releases shared resources.
            channel?.closeChannel();
            channel?.unassignChannel();
            base.DoDispose();
        }

        protected override void DoInvokeResponse(AntResponse response) {
            SafeInvoke(channelResponseEvent, Config.ChannelId, response);
        }

        public MessagingReturnCode SendAcknowledgedData(byte[] data) {
            if (Debug) {
                Log.Debug($"Sending data 0x{data.ToHexString()};{Config}");
            }
            return (MessagingReturnCode)channel.sendAcknowledgedData(data, 400);
        }
    }
}
