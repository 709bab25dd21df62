/*
 * Wraps a device that reports speed but not power, and adds a derived power value. Each speed
 * sample is converted through a PowerCurve built from the trainer data, and the result is exposed
 * alongside the device's own samples. The wrapped device's SampleChanged drives this through
 * OnSampleChanged, which stores the latest power sample that CurrentValue and CurrentValues read.
 * Release detaches that handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;

namespace Sydenor.Backend.Device.ClassicTrainers
{
    public class SpeedToPowerDevice : SingleDeviceWrapper, ISampleSource, ISourceDevice
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public SpeedToPowerDevice(BaseDevice device, TrainerData trainerData) : base(device)
        {
            if (!device.SupportedAttributes.Contains(SydenorAttribute.Speed))
            {
                throw new ArgumentException("Device does not support Speed");
            }

            if (device.SupportedAttributes.Contains(SydenorAttribute.Power))
            {
                throw new ArgumentException("Device cannot not support Power");
            }

            // The curve is built before the handler is attached, so OnSampleChanged never runs
            // without one.
            InitTrainer(trainerData);

            device.SampleChanged += OnSampleChanged;
        }

        private TrainerData _trainerData;
        public TrainerData ClassicTrainer => _trainerData;

        private PowerCurve _powerCurve;

        /// <summary>
        /// These members use new rather than override, so they apply only through a
        /// SpeedToPowerDevice reference. A base-class reference reaches the base members instead.
        /// </summary>
        public new event EventHandler<TrainingSample> SampleChanged
        {
            add => _sampleChanged += value;
            remove => _sampleChanged -= value;
        }

        /// <summary>
        /// This can be called again to swap curves. Later speed samples use the new curve, but the
        /// stored power sample is kept until the next speed sample arrives.
        /// </summary>
        public void InitTrainer(TrainerData trainerData)
        {
            _trainerData = trainerData ?? throw new ArgumentNullException(nameof(trainerData));
            _powerCurve = new PowerCurve(_trainerData.PowerCurve);
        }

        TrainingSample _powerSample;
        private WeakEvent<EventHandler<TrainingSample>> _sampleChanged = new WeakEvent<EventHandler<TrainingSample>>();

        public new IEnumerable<SydenorAttribute> SupportedAttributes =>
            Device.DeviceInfo.SupportedAttributes.Union(new[] {SydenorAttribute.Power});

        /// <summary>
        /// If the wrapped device starts reporting power itself, this warns once and returns the
        /// device's values without the derived sample. Otherwise it appends the derived sample once
        /// one exists.
        /// </summary>
        public new IEnumerable<TrainingSample> CurrentValues
        {
            get
            {
                if (Device.CurrentValues.Any(sample => sample.Type == SydenorAttribute.Power))
                {
                    Log.Once("SpeedDeviceContainsPower")?.Warn($"SpeedDeviceContainsPower: {DeviceInfo}");
                    return Device.CurrentValues;
                }
                return _powerSample == null ? Device.CurrentValues : Device.CurrentValues.Append(_powerSample);
            }
        }

        public new TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // The result is null until the first speed sample arrives.
            return attribute == SydenorAttribute.Power ? _powerSample : Device.CurrentValue(attribute);
        }

        public override SourceDeviceType Type => SourceDeviceType.ClassicTrainer;

        /// <summary>
        /// Every incoming sample is forwarded first. A speed sample then raises a second event
        /// carrying the derived power, stamped with the speed sample's timestamp.
        /// </summary>
        private void OnSampleChanged(object sender, TrainingSample sample)
        {
            _sampleChanged?.Call(this, sample);
            if (sample.Type != SydenorAttribute.Speed) return;
            _powerSample = new TrainingSample(SydenorAttribute.Power, _powerCurve.GetPower(sample.Value), sample.Timestamp);
            _sampleChanged?.Call(this, _powerSample);
        }

        protected internal override void Release()
        {
            base.Release();
            Device.SampleChanged -= OnSampleChanged;

        }
    }
}
