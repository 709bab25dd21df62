/*
 * A device set for running that accepts heart rate, running speed and running cadence sources. It
 * counts as ready for training once a speed source is set. SetSource rejects the running power and
 * controllable types as not supported yet, and any other type with an argument error, so only the
 * three accepted types reach DoSetSource. Attributes map to the running source types, and
 * SetNullSources offers a device to each slot. Its serialized form is RunDeviceSetData.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Storage;
using Sydenor.UI.Device;
using Sydenor.Utils;

namespace Sydenor.Backend.DeviceSet
{
    [ObsoleteRunningMode]
    public class RunDeviceSet : BaseDeviceSet, IDataSerializable<RunDeviceSetData>
    {
        /// <summary>
        /// The combined flags reported as the supported source types; they match the three cases
        /// that SetSource accepts.
        /// </summary>
        private const DeviceSourceType RunningDeviceSet = DeviceSourceType.HeartRate
                                                          | DeviceSourceType.RunningSpeed
                                                          | DeviceSourceType.RunningCadence
                                                          ;
        
        public override SourceDeviceType Type => SourceDeviceType.RunDeviceSet;
        
        public RunDeviceSetData ToData()
        {
            return RunDeviceSetData.From(this);
        }

        /// <summary>
        /// Speed alone is enough to train, while IsDeviceSetComplete also needs cadence and heart
        /// rate.
        /// </summary>
        public override bool ReadyForTraining => SpeedSource != null;
        public override DeviceSourceType SupportedSourceTypes => RunningDeviceSet;

        public override void SetSource(DeviceSourceType type, AbstractDevice source)
        {
            switch (type)
            {
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.RunningSpeed:
                case DeviceSourceType.RunningCadence:
                    DoSetSource(type, source);
                    break;
                case DeviceSourceType.RunningPower:
                case DeviceSourceType.RunningControllable:
                    throw new ArgumentException($"Unable to create {type}, not supported yet");
                default:
                    throw new ArgumentException($"Type {type} not supported by {GetType().FullName}", nameof(type));
            }
        }

        public override bool IsDeviceSetComplete()
        {
            return (HeartRateSource != null
                    && CadenceSource != null
                    && SpeedSource != null);
        }

        public AbstractDevice SpeedSource => GetSource(DeviceSourceType.RunningSpeed);
        public AbstractDevice HeartRateSource => GetSource(DeviceSourceType.HeartRate);
        public AbstractDevice CadenceSource => GetSource(DeviceSourceType.RunningCadence);

        protected override DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Speed:
                    return DeviceSourceType.RunningSpeed;
                case SydenorAttribute.Cadence:
                    return DeviceSourceType.RunningCadence;
                // Power maps to RunningPower, a type SetSource refuses, so no source can be set
                // for it here.
                case SydenorAttribute.Power:
                    return DeviceSourceType.RunningPower;
                // Any other attribute uses the base mapping.
                default:
                    return base.MapToSampleSourceType(type);
            }
        }

        protected override void SetNullSources(AbstractDevice device)
        {
            // Slots are offered the device in the order speed, cadence, heart rate, each together
            // with its current source.
            TrySetSourceIfNotSetYet(device, SpeedSource, DeviceSourceType.RunningSpeed);
            TrySetSourceIfNotSetYet(device, CadenceSource, DeviceSourceType.RunningCadence);
            TrySetSourceIfNotSetYet(device, HeartRateSource, DeviceSourceType.HeartRate);
        }
    }
}
