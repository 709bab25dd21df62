/*
 * Runs one BLE running speed and cadence service. On creation it registers speed and cadence
 * capabilities. Once characteristics are discovered, it subscribes to the measurement
 * characteristic and reads the sensor location. Each measurement notification is decoded, recorded
 * as speed and cadence values and announced as a characteristic change. The service counts as
 * ready only after the measurement subscription callback has run, and it maps no device command to
 * a characteristic.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    public class RscService : BleService
    {
        /// <summary>
        /// Null until the sensor location read started at discovery succeeds.
        /// </summary>
        public SensorLocation? SensorLocation;

        internal RscService(BleServiceInfo service, IDeviceEnvironment settings,
            IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
            CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.RunningSpeed, false);
            CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.RunningCadence, false);
            cadenceHelper = new RunningCadenceHelper();
        }

        #region Service base class abstract functions

        protected override bool CheckState()
        {
            // Readiness depends only on the measurement subscription; the sensor location read
            // does not gate it.
            return rscMeasurementCharacteristicSubscribed;
        }

        protected override void CharacteristicsDiscovered(BleResponse<System.Collections.Generic.List<BleCharacteristicInfo>> response)
        {
            // Characteristics other than the two matched here are ignored.
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.RscMeasurement))
                { SubscribeCharacteristic(characteristic, RscMeasurementCharacteristicSubscribed, RscMeasurementCharacteristicRead); }
                else if (characteristic.MatchGuid(BleApi.Characteristics.SensorLocation))
                { ReadCharacteristic(characteristic, SensorLocationCharacteristicRead); }
            });
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // Returning null for every command type means no command has a characteristic in this
            // service.
            return null;
        }

        #endregion

        #region Characteristic callbacks

        private void RscMeasurementCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            // This flag is what CheckState reports, so it is set before CheckAndSetState runs.
            rscMeasurementCharacteristicSubscribed = true;
            CheckAndSetState();
        }

        private void RscMeasurementCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // The factory builds a MeasurementValue from the payload, and its constructor throws
            // ArgumentException for fewer than four bytes. A non-success result or a null value
            // ends the handler before anything is recorded.
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new MeasurementValue(response.Data),
                    out var measurementValue) != CommandResponseCode.Success || measurementValue == null)
            { return; }

            RecordValue(SydenorAttribute.Speed, measurementValue.Speed);
            // Speed is recorded as decoded, while the raw cadence goes through the helper first.
            RecordValue(SydenorAttribute.Cadence, cadenceHelper.GetCadence(measurementValue.Cadence));
            InvokeCharacteristicChanged(measurementValue);
        }

        private void SensorLocationCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response,
                    (info, bleResponse) => new SensorLocationValue(response.Data),
                    out var measurementValue) != CommandResponseCode.Success)
            { return; }

            // Overwritten on every successful read.
            this.SensorLocation = measurementValue.SensorLocation;
            InvokeCharacteristicChanged(measurementValue);
        }

        #endregion

        #region Notification callbacks

        private bool rscMeasurementCharacteristicSubscribed;

        private RunningCadenceHelper cadenceHelper;

        #endregion
    }
}
