/*
 * Groups the byte and integer constants used to set up ANT channels: network numbers, reserved
 * scan channel numbers, radio frequency bytes, channel periods per device type and eight-byte
 * network keys.
 */
namespace Sydenor.Backend.Device.Ant
{
    public static class AntApi
    {
        public const byte NetworkIdAntPlus = 0;
        public const byte NetworkIdSaris   = 1;

        /// <summary>
        /// Each reserved scan channel number equals the network number of the same name, 0 for ANT+
        /// and 1 for Saris, and the reserved count is one channel.
        /// </summary>
        public const byte ReservedScanChannelIdAntPlus      = 0;
        public const byte ReservedScanChannelIdSaris        = 1;
        public const byte ReservedScanChannelsCount         = 1;

        public const byte FrequencyAntPlusSensors = 0x39;
        public const byte FrequencyRu             = 0x35;

        /// <summary>
        /// AntChannelFactory picks one of these periods per device type; the Ru and power meter
        /// periods share the value 8182.
        /// </summary>
        public const int AntPeriodRu                    = 8182;
        public const int AntPeriodHeartRate             = 8070;
        public const int AntPeriodPowerMeter            = 8182;
        public const int AntPeriodSpeedOnly             = 8118;
        public const int AntPeriodCadenceOnly           = 8102;
        public const int AntPeriodSpeedAndCadence       = 8086;
        public const int AntPeriodHub                   = 10923;
        public const int AntPeriodFitnessEquipment      = 8192;
        public const int AntPeriodStrideSpeedAndDistance = 8134;

        public static readonly byte[] NetworkKeyAntPlus           = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static readonly byte[] NetworkKeyAntFs             = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static readonly byte[] NetworkKeyGarminDeveloper   = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static readonly byte[] NetworkKeyPublic            = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static readonly byte[] NetworkKeySaris             = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    }
}
