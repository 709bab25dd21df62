using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Storage;
using Sydenor.UI.Device;
using Sydenor.UI.Device.TireSize;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// The devices of a bike ride: a power source (a power meter or trainer, or a classic trainer
    /// whose speed is turned into power), a heart-rate and a cadence source, and the trainer whose
    /// resistance is controlled.
    /// </summary>
    public class BikeDeviceSet : BaseDeviceSet, IDataSerializable<BikeDeviceSetData>
    {
        private const DeviceSourceType BikeSourceTypes = DeviceSourceType.CyclingPower
                                                         | DeviceSourceType.CyclingSpeedToPower
                                                         | DeviceSourceType.HeartRate
                                                         | DeviceSourceType.CyclingCadence
                                                         | DeviceSourceType.CyclingControllable;

        public override SourceDeviceType Type => SourceDeviceType.BikeDeviceSet;

        public override DeviceSourceType SupportedSourceTypes => BikeSourceTypes;

        /// <summary>
        /// The trainer whose power curve turns speed into power for a speed-only source.
        /// </summary>
        public TrainerData ClassicTrainer { get; set; }

        public TireSize TireSize { get; set; }

        /// <summary>
        /// Direct power wins over power derived from speed.
        /// </summary>
        public AbstractDevice PowerSource => GetSource(DeviceSourceType.CyclingPower) ?? GetSource(DeviceSourceType.CyclingSpeedToPower);

        public AbstractDevice HeartRateSource => GetSource(DeviceSourceType.HeartRate);

        public AbstractDevice CadenceSource => GetSource(DeviceSourceType.CyclingCadence);

        public ResistanceController ResistanceController => GetSource(DeviceSourceType.CyclingControllable) as ResistanceController;

        /// <summary>
        /// A ride needs power; the other sources are optional.
        /// </summary>
        public override bool ReadyForTraining => PowerSource != null;

        public BikeDeviceSetData ToData()
        {
            return BikeDeviceSetData.From(this);
        }

        public override bool IsDeviceSetComplete()
        {
            return PowerSource != null
                   && HeartRateSource != null
                   && CadenceSource != null
                   && ResistanceController != null;
        }

        /// <summary>
        /// A plain device set as speed-to-power source is wrapped with the classic trainer's power
        /// curve, and one set as controllable source is wrapped in a resistance controller. Null
        /// clears the role.
        /// </summary>
        public override void SetSource(DeviceSourceType type, AbstractDevice source)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingCadence:
                    DoSetSource(type, source);
                    break;
                case DeviceSourceType.CyclingSpeedToPower:
                    DoSetSource(type, source is BaseDevice speedDevice ? new SpeedToPowerDevice(speedDevice, ClassicTrainer) : source);
                    break;
                case DeviceSourceType.CyclingControllable:
                    DoSetSource(type, source is BaseDevice trainer ? new ResistanceController(trainer) : source);
                    break;
                default:
                    throw new ArgumentException($"Type {type} not supported by {GetType().FullName}", nameof(type));
            }
        }

        protected override DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Power:
                case SydenorAttribute.PowerBalance:
                    return GetSource(DeviceSourceType.CyclingPower) != null ? DeviceSourceType.CyclingPower : DeviceSourceType.CyclingSpeedToPower;
                case SydenorAttribute.Speed:
                    return GetSource(DeviceSourceType.CyclingSpeedToPower) != null ? DeviceSourceType.CyclingSpeedToPower : DeviceSourceType.CyclingPower;
                case SydenorAttribute.Cadence:
                    return DeviceSourceType.CyclingCadence;
                default:
                    return base.MapToSampleSourceType(type);
            }
        }

        /// <summary>
        /// The roles are filled in order power, cadence, heart rate, resistance, each only when it
        /// is still empty.
        /// </summary>
        protected override void SetNullSources(AbstractDevice device)
        {
            TrySetSourceIfNotSetYet(device, GetSource(DeviceSourceType.CyclingPower), DeviceSourceType.CyclingPower);
            TrySetSourceIfNotSetYet(device, CadenceSource, DeviceSourceType.CyclingCadence);
            TrySetSourceIfNotSetYet(device, HeartRateSource, DeviceSourceType.HeartRate);
            if (ResistanceController == null && device is BaseDevice baseDevice && CanSetAsSource(device, DeviceSourceType.CyclingControllable))
            {
                SetSourceInternal(new ResistanceController(baseDevice), DeviceSourceType.CyclingControllable);
            }
        }
    }
}
