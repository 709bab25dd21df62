/*
 * Parses the fitness machine feature characteristic into two flag sets. The Supports properties
 * test single bits, so callers can check one machine capability or settable target each.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fitness machine feature: the machine features in bytes 0-3 and the target settings in bytes
    /// 4-7, both little-endian bit fields.
    /// </summary>
    public class FeatureValue : SuccessOnlyCharacteristicValue
    {
        public FeatureValue(byte[] data) : base(BleApi.Characteristics.FitnessMachineFeature, data)
        {
            // Shorter input is rejected before any parsing. Six bytes, for example, throw with
            // "got 6", and null reports 0. Bytes past the eighth are ignored.
            if (data == null || data.Length < 8)
            {
                throw new ArgumentException($"Fitness machine feature needs 8 bytes, got {data?.Length ?? 0}", nameof(data));
            }

            // Each half is read as one 32-bit value and cast straight to its flags enum. Bytes 01
            // 00 00 00 give a Features value of 1, and bits with no named flag are kept as they
            // are.
            Features = (FeatureFlags) BitConverter.ToUInt32(data, 0);
            TargetSettings = (TargetSettingsFlags) BitConverter.ToUInt32(data, 4);
        }

        public FeatureFlags Features { get; }

        public TargetSettingsFlags TargetSettings { get; }

        public bool SupportsPower => Features.HasFlag(FeatureFlags.Power);

        public bool SupportsCadence => Features.HasFlag(FeatureFlags.Cadence);

        public bool SupportsHeartRate => Features.HasFlag(FeatureFlags.HeartRate);

        public bool SupportsTargetPower => TargetSettings.HasFlag(TargetSettingsFlags.Power);

        public bool SupportsBikeSimulation => TargetSettings.HasFlag(TargetSettingsFlags.BikeSimulationParams);

        public bool SupportsInclination => TargetSettings.HasFlag(TargetSettingsFlags.Inclination);

        public bool SupportsSetWheelCircumference => TargetSettings.HasFlag(TargetSettingsFlags.WheelCircumference);
    }
}
