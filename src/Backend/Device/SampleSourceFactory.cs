/*
 * Builds sample sources from saved SourceDeviceData through a device adapter. Single-device types
 * become one BaseDevice from the first stored DeviceInfoData. Bike and run set types build a
 * device set whose slots are filled one at a time. Each slot goes through TryCreateDevice, which
 * re-enters CreateSource, logs create failures as warnings with the data serialised to JSON, and
 * yields null. A failed slot therefore does not stop the other slots from being filled.
 */
using System;
using System.Linq;
using NLog;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Device;
using Sydenor.Utils;
using JsonUtility = fastJSON.JSON;
using PeldaRia.Logging;


namespace Sydenor.Backend.Device
{
    public static class SampleSourceFactory
    {
        static readonly ILogger Log = SydenorLogger.GetLogger();

        public static ISampleSource CreateSource(SourceDeviceData deviceData, IDeviceAdapter deviceAdapter)
        {
            // Missing data and a disposed adapter both give null rather than an exception. Only a
            // null adapter throws.
            if (deviceData == null)
            {
                return null;
            }

            if (deviceAdapter == null)
            {
                throw new ArgumentNullException("deviceAdapter", "IDeviceAdapter must be valid in order to create device");
            }

            if (deviceAdapter.IsDisposed)
            {
                return null;
            }
            switch (deviceData.Type)
            {
                case SourceDeviceType.SimpleDevice:
                case SourceDeviceType.ClassicTrainer:
                case SourceDeviceType.ResistanceController:
                    // Only the first DeviceInfoData is used. A null or empty Devices list gives a
                    // null info and therefore a null device.
                    DeviceInfoData infoData = deviceData.Devices?.FirstOrDefault();
                    return CreateDevice(deviceAdapter, infoData);
                case SourceDeviceType.BikeDeviceSet:
                    // A set type whose object is not the matching data subclass falls through to
                    // the inconsistent-data exception below.
                    BikeDeviceSetData bikeData = deviceData as BikeDeviceSetData;
                    if (bikeData != null)
                    {
                        return CreateBikeSet(deviceAdapter, bikeData);
                    }

                    break;
                case SourceDeviceType.RunDeviceSet:
                    RunDeviceSetData runData = deviceData as RunDeviceSetData;
                    if (runData != null)
                    {
                        return CreateRunSet(deviceAdapter, runData);
                    }

                    break;
                case SourceDeviceType.DistributedSystem:
                    throw new CreateSourceException("Not implemented creating of: " + nameof(SourceDeviceType.DistributedSystem));
                default:
                    throw new CreateSourceException($"Unknown {nameof(SourceDeviceType)}: {deviceData.Type}");
            }
            throw new CreateSourceException($"Inconsistent {deviceData.Type} data");
        }

        private static BaseDevice CreateDevice(IDeviceAdapter deviceAdapter, DeviceInfoData infoData)
        {
            if (infoData != null)
            {
                DeviceInfo info = new DeviceInfo.DeviceInfoBuilder(infoData).Build();
                return deviceAdapter.CreateDevice(info);
            }

            return null;
        }

        private static ISampleSource CreateBikeSet(IDeviceAdapter deviceAdapter, BikeDeviceSetData bikeData)
        {
            var bikeSet = new BikeDeviceSet()
            {
                ClassicTrainer = bikeData.ClassicTrainer,
                TireSize = Sydenor.UI.Device.TireSize.TireSize.From(bikeData.TireSize)
            };

            // The slots are filled in this order: power, resistance controller, heart rate, then
            // cadence.
            TrySetBikePowerSource(deviceAdapter, bikeSet, bikeData.PowerSource);
            TrySetBikeControllableSource(deviceAdapter, bikeSet, bikeData.ResistanceControllerSource);
            TrySetSource(deviceAdapter, DeviceSourceType.HeartRate, bikeSet, bikeData.HeartRateSource);
            TrySetSource(deviceAdapter, DeviceSourceType.CyclingCadence, bikeSet, bikeData.CadenceSource);

            return bikeSet;
        }

        [ObsoleteRunningMode]
        private static ISampleSource CreateRunSet(IDeviceAdapter deviceAdapter, RunDeviceSetData runData)
        {
            var runSet = new RunDeviceSet();
            TrySetSource(deviceAdapter, DeviceSourceType.RunningSpeed, runSet, runData.SpeedSource);
            TrySetSource(deviceAdapter, DeviceSourceType.HeartRate, runSet, runData.HeartRateSource);
            TrySetSource(deviceAdapter, DeviceSourceType.RunningCadence, runSet, runData.CadenceSource);

            return runSet;
        }

        private static BaseDevice TryCreateDevice(SourceDeviceData deviceData, IDeviceAdapter deviceAdapter)
        {
            try
            {
                // The CreateSourceException and ArgumentException handlers below also cover the
                // ArgumentNullException thrown for a null adapter.
                return (BaseDevice)CreateSource(deviceData, deviceAdapter);
            }
            catch (CreateSourceException ex)
            {
                Log.Warn("Unable to create source device: " + ex.Message + ", data:\n" + JsonUtility.ToJSON(deviceData));
                return null;
            }
            catch (ArgumentException ex)
            {
                Log.Warn(ex, "Unable to create source device: " + ex.Message + ", data:\n" + JsonUtility.ToJSON(deviceData));
                return null;
            }
        }

        private static void TrySetSource(IDeviceAdapter deviceAdapter, DeviceSourceType deviceSourceType,
            BaseDeviceSet bikeSet, SourceDeviceData sourceData)
        {
            if (sourceData == null) return;
            try
            {
                // The TryCreateDevice result, which may be null, is passed straight to SetSource.
                // An ArgumentException thrown by SetSource is logged and that slot is skipped.
                bikeSet.SetSource(deviceSourceType, TryCreateDevice(sourceData, deviceAdapter));
            }
            catch (ArgumentException ex)
            {
                Log.Error(ex, "Error setting deviceSourceType: " + ex.Message + "\n" + JsonUtility.ToJSON(sourceData));
            }
        }

        private static void TrySetBikePowerSource(IDeviceAdapter deviceAdapter, BaseDeviceSet bikeSet, SourceDeviceData sourceData)
        {
            if (sourceData == null) return;
            // A classic trainer fills the speed-to-power slot. Any other type fills the direct
            // power slot.
            DeviceSourceType type = sourceData.Type == SourceDeviceType.ClassicTrainer ? DeviceSourceType.CyclingSpeedToPower : DeviceSourceType.CyclingPower;
            TrySetSource(deviceAdapter, type, bikeSet, sourceData);
        }

        private static void TrySetBikeControllableSource(IDeviceAdapter deviceAdapter, BaseDeviceSet bikeSet, SourceDeviceData sourceData)
        {
            if (sourceData == null) return;
            // Only ResistanceController data may fill the controllable slot. Any other type is
            // logged and ignored.
            if (sourceData.Type == SourceDeviceType.ResistanceController)
            {
                TrySetSource(deviceAdapter, DeviceSourceType.CyclingControllable, bikeSet, sourceData);
            }
            else
            {
                Log.Warn("Inconsistent ResistanceControllerSource data: " + JsonUtility.ToJSON(sourceData));
            }
        }
    }
}
