/*
 * Keeps one device for each source type and serves their latest samples as a single sample source.
 * Subclasses set a device for a type through DoSetSource or TrySetSourceIfNotSetYet, and both go
 * through SetSourceInternal, which replaces the mapping and raises DeviceSetChanged. Each mapped
 * device that is itself a sample source has DeviceSampleChanged subscribed once, however many
 * types it serves. A sample is stored and raised again as SampleChanged only if its sender is the
 * device mapped to the type that MapToSampleSourceType gives for the sample's attribute, and the
 * sample passes validation against the current clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI;
using Sydenor.UI.Device;

namespace Sydenor.Backend.DeviceSet
{
    public abstract class BaseDeviceSet : ISampleSource, ISourceDevice, IDeviceSourceTypeProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Source type to device; one device may appear under several keys, which is why
        /// subscription is counted per device and not per key.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, AbstractDevice> sampleSourceMapping =
            new Dictionary<DeviceSourceType, AbstractDevice>();

        /// <summary>
        /// Latest accepted sample per attribute; its keys are also what SupportedAttributes
        /// reports, so an attribute appears only once a valid sample for it has arrived.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values =
            new Dictionary<SydenorAttribute, TrainingSample>();

        private WeakEvent<EventHandler<TrainingSample>> sampleChanged;

        protected WeakEvent<EventHandler<BaseDeviceSet>> deviceSetChanged;

        protected BaseDeviceSet()
        {
        }

        public event EventHandler<TrainingSample> SampleChanged

        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        public event EventHandler<BaseDeviceSet> DeviceSetChanged

        {
            add => deviceSetChanged += value;
            remove => deviceSetChanged -= value;
        }

        public abstract SourceDeviceType Type { get; }

        /// <summary>
        /// Flattens the underlying devices of every mapped source and drops repeats, so a device
        /// mapped under two types is listed once.
        /// </summary>
        public virtual IEnumerable<BaseDevice> SourceDevices =>
            sampleSourceMapping.Values.SelectMany(s => s.SourceDevices).ToList().Distinct();

        /// <summary>
        /// Returns an array snapshot, so callers can enumerate it while new samples update the
        /// dictionary.
        /// </summary>
        public IEnumerable<TrainingSample> CurrentValues => values.Values.ToArray();
        public IEnumerable<SydenorAttribute> SupportedAttributes => values.Keys;

        public bool SetMultipleSources { get; internal set; }

        public abstract bool ReadyForTraining { get; }

        public abstract DeviceSourceType SupportedSourceTypes { get; }

        /// <summary>
        /// Returns null for an attribute with no accepted sample yet.
        /// </summary>
        public TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            return values.GetValueOrDefault(attribute);
        }

        public abstract bool IsDeviceSetComplete();

        public void UpdateSimulatorSettings(DeviceSetData deviceSetsData)
        {
            // Nothing happens unless the simulator adapter is switched on; devices of other kinds
            // are skipped by TrySetSimulatorPowerSeed.
            if (!deviceSetsData.SimulatorAdapterOn) return;

            SourceDevices.ForEach(device =>
            {
                TrySetSimulatorPowerSeed(device, deviceSetsData.SimulatorPower, deviceSetsData.SimulatorConstantPower);
            });
        }

        public List<AbstractDevice> GetSources()
        {
            return sampleSourceMapping.Values.ToList();
        }

        public AbstractDevice GetSource(DeviceSourceType type)
        {
            return sampleSourceMapping.GetValueOrDefault(type);
        }

        /// <summary>
        /// ORs together every key whose device is this one or wraps it as a resistance or
        /// speed-to-power controller; returns None when it is assigned nowhere.
        /// </summary>
        public virtual DeviceSourceType GetSourceTypesDeviceIsAssignedTo(AbstractDevice device)
        {
            return sampleSourceMapping
                .Where(pair => pair.Value.Equals(device) ||
                               (pair.Value is ResistanceController resistanceController && resistanceController.Device.Equals(device)) ||
                               (pair.Value is Device.ClassicTrainers.SpeedToPowerDevice speedToPowerController && speedToPowerController.Device.Equals(device)))
                .Aggregate(DeviceSourceType.None, (current, pair) => current | pair.Key);
        }

        public abstract void SetSource(DeviceSourceType type, AbstractDevice source);

        protected virtual void SetNullSources(AbstractDevice device)
        {
        }

        protected void DoSetSource(DeviceSourceType type, AbstractDevice device)
        {
            // A null device passes this check, so it clears the source for the type.
            if (!CanSetAsSource(device, type))
            {
                throw new ArgumentException(
                    $"Device {device.GetType().Name} not supported by {GetType().Name} " +
                    $"to be {type}. Supported: {device.SupportedSourceTypes}, " +
                    $"{string.Join(", ", device.SourceDevices.Select(baseDevice => baseDevice.SupportedAttributes)).Distinct()}");
            }

            (GetSource(type) as WrapperDevice)?.Release();

            SetSourceInternal(device, type);

            // When multiple sources are allowed and a device was given, SetNullSources is called
            // for each of its underlying devices; the base version does nothing.
            if (!CanSetMultipleSources(device))
            {
                return;
            }

            foreach (var baseDevice in device.SourceDevices)
            {
                SetNullSources(baseDevice);
            }
        }

        protected void SetSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                RemoveSourceInternal(GetSource(type), type);
            }
            else
            {
                // Removing first drops the old device's samples for this type and unsubscribes it
                // if it is no longer mapped elsewhere.
                if (sampleSourceMapping.ContainsKey(type))
                {
                    RemoveSourceInternal(GetSource(type), type);
                }


                AddSourceInternal(source, type);
            }

            // Raised even when nothing was mapped for a null source, so listeners hear of every
            // call.
            SafeInvoke(deviceSetChanged, this);
        }

        protected static bool CanSetAsSource(ISourceDevice source, DeviceSourceType sourceType)
        {
            // HasFlag needs every bit of sourceType to be supported, so a combined type is
            // accepted only if the device supports all of its parts.
            return source == null || source.SupportedSourceTypes.HasFlag(sourceType);
        }

        protected virtual DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            // Only heart rate maps to a real source type here; every other attribute maps to None
            // unless a subclass overrides this.
            return type == SydenorAttribute.HeartRate ? DeviceSourceType.HeartRate : DeviceSourceType.None;
        }

        /// <summary>
        /// Fills a type only while it is still empty, leaving a source already chosen untouched.
        /// </summary>
        protected void TrySetSourceIfNotSetYet(AbstractDevice device, AbstractDevice currentSource, DeviceSourceType type)
        {
            if (currentSource == null && device != null && CanSetAsSource(device, type))
            {
                SetSourceInternal(device, type);
            }
        }

        protected static void SafeInvoke(WeakEvent<EventHandler<BaseDeviceSet>> callback, BaseDeviceSet source)
        {
            // Passes the set as both sender and event argument.
            ExceptionUtils.SafeInvoke(callback, new object[] { source, source }, Log);
        }

        private bool CanSetMultipleSources(AbstractDevice source)
        {
            return SetMultipleSources && source != null;
        }

        private void RemoveSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                return;
            }

            // Attributes are collected before the mapping changes, because MapToSampleSourceType
            // decides which samples belong to this type.
            var attributesToRemove = values.Keys.Where(attribute => MapToSampleSourceType(attribute) == type).ToList();

            // If the type was not mapped, stored samples are left as they are.
            if (!sampleSourceMapping.Remove(type)) return;
            foreach (var attribute in attributesToRemove)
            {
                values.Remove(attribute);
            }

            // The device stays subscribed while it still serves another type.
            if (sampleSourceMapping.ContainsValue(source)) return;
            if (source is ISampleSource sampleSource)
            {
                sampleSource.SampleChanged -= DeviceSampleChanged;
            }
        }

        private void AddSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                return;
            }

            // Checked before the assignment, so a device already mapped under another key is not
            // subscribed a second time.
            bool anySourceSet = sampleSourceMapping.ContainsValue(source);
            sampleSourceMapping[type] = source;

            if (anySourceSet) return;
            if (source is ISampleSource sampleSource)
            {
                sampleSource.SampleChanged += DeviceSampleChanged;
            }
        }

        private void DeviceSampleChanged(object sender, TrainingSample sample)
        {
            // Samples from a device not currently mapped for that attribute's type, or samples
            // that fail validation, are dropped without notice.
            if (!IsValidSourceForSample((ISampleSource) sender, sample.Type) ||
                !TrainingSampleValidator.IsValid(sample, Clock.Now)) return;

            values[sample.Type] = sample;
            SafeInvoke(sampleChanged, this, sample);
        }

        private bool IsValidSourceForSample(ISampleSource source, SydenorAttribute type)
        {
            var deviceSourceType = MapToSampleSourceType(type);

            // False when nothing is mapped for the type.
            return sampleSourceMapping.GetValueOrDefault(deviceSourceType)?.Equals(source) ?? false;
        }

        private static void SafeInvoke(WeakEvent<EventHandler<TrainingSample>> callback, BaseDeviceSet source,
            TrainingSample sample)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { source, sample }, Log);
        }

        /// <summary>
        /// A simulator device takes both the seed and the constant flag; the other device kind gets
        /// only the seed.
        /// </summary>
        private static void TrySetSimulatorPowerSeed(ISampleSource device, int powerSeed, bool constant)
        {
            if (device is Device.Simulator.SimulatorDevice simulatorDevice)
            {
                simulatorDevice.PowerSeed = powerSeed;
                simulatorDevice.ConstantPower = constant;
            }
            else if (device is Device.LorvaVo.LorvaVoDevice lorvaVoDevice)
            {
                lorvaVoDevice.TrySetSimulatorPowerSeed(powerSeed);
            }
        }
    }
}
