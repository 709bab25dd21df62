using System;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.Speed;
using Sydenor.Backend.Device.Ant.SpeedAndCadence;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Creates the ANT device class that matches the device type in the device's address.
    /// </summary>
    public static class AntDeviceFactory
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException for device types the app has no device class for.
        /// </summary>
        public static AntDevice CreateDevice(DeviceInfo deviceInfo, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger)
        {
            var channelId = hwInterface.GetChannelId(deviceInfo.Address);
            switch (channelId?.DeviceTypeId)
            {
                case AntDeviceType.FitnessEquipment:
                    return new FecDevice(deviceInfo, settings, hwInterface, messenger);
                case AntDeviceType.HeartRate:
                    return new HeartRateDevice(deviceInfo, settings, hwInterface, messenger);
                case AntDeviceType.SpeedOnly:
                    return new SpeedDevice(deviceInfo, settings, hwInterface, messenger);
                case AntDeviceType.SpeedAndCadence:
                    return new ScDevice(deviceInfo, settings, hwInterface, messenger);
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceInfo), $"No ANT device for {deviceInfo.Address}");
            }
        }
    }
}
