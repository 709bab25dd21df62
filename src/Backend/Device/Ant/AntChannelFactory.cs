/*
 * Maps the device type of an ANT channel id to an ANT+ channel configuration that uses the
 * matching channel period from AntApi, or to null for types it does not configure.
 */
using Sydenor.Backend.Device.Ant.HwInterface;

namespace Sydenor.Backend.Device.Ant
{
    public static class AntChannelFactory
    {
        /// <summary>
        /// Builds the configuration for connecting to one known device on the given user channel.
        /// The whole channel id is passed on, but only its DeviceTypeId chooses the period; for
        /// example, HeartRate gives period 8070.
        /// </summary>
        public static ChannelConfiguration CreateConnectDeviceConfig(byte userChannel, AntChannelId channelId)
        {
            switch (channelId.DeviceTypeId)
            {
                case AntDeviceType.HeartRate:
                    return ChannelConfiguration.AntPlusChannelConfiguration(userChannel, channelId, AntApi.AntPeriodHeartRate);
                case AntDeviceType.FitnessEquipment:
                    return ChannelConfiguration.AntPlusChannelConfiguration(userChannel, channelId, AntApi.AntPeriodFitnessEquipment);
                case AntDeviceType.SpeedAndCadence:
                    return ChannelConfiguration.AntPlusChannelConfiguration(userChannel, channelId, AntApi.AntPeriodSpeedAndCadence);
                case AntDeviceType.CadenceOnly:
                    return ChannelConfiguration.AntPlusChannelConfiguration(userChannel, channelId, AntApi.AntPeriodCadenceOnly);
                case AntDeviceType.BikePower:
                    return ChannelConfiguration.AntPlusChannelConfiguration(userChannel, channelId, AntApi.AntPeriodPowerMeter);
                case AntDeviceType.SpeedOnly:
                    return ChannelConfiguration.AntPlusChannelConfiguration(userChannel, channelId, AntApi.AntPeriodSpeedOnly);
                case AntDeviceType.StrideSpeedAndDistance:
                    return ChannelConfiguration.AntPlusChannelConfiguration(userChannel, channelId, AntApi.AntPeriodStrideSpeedAndDistance);
                // Hub, remote control, power beam and any unlisted type yield null, so callers
                // must handle a missing configuration.
                case AntDeviceType.Hub:
                case AntDeviceType.RemoteControl:
                case AntDeviceType.PowerBeam:
                default:
                    return null;
            }
        }
    }
}
