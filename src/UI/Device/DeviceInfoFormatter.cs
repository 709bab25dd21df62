/*
 * Turns a device's hardware data into display strings. Battery becomes a formatted percentage, or
 * null when unknown; every other field is returned as is, or "N/A" when missing.
 */
using Sydenor.Backend.Device;
using static Sydenor.Utils.Units;
using PeldaRia.Utils.Formatters;
using System;

namespace Sydenor.UI.Device
{
    public class DeviceInfoFormatter
    {
        private readonly BaseDevice device;

        public DeviceInfoFormatter(BaseDevice device)
        {
            // A null device throws ArgumentException here, so the getters skip that check;
            // DeviceHwData itself is not checked.
            this.device = device ?? throw new ArgumentException("Device can not be null");
        }

        public string GetBatteryStatus()
        {
            if (device.DeviceHwData.Battery != null)
            {
                // The nullable battery value is cast to double for the formatter in
                // UnitFormat.Style2.
                return PercentFormatter.Format((double)device.DeviceHwData.Battery, UnitFormat.Style2);
            }
            
            // Returns null rather than "N/A", so callers must handle a missing battery value
            // themselves.
            return null;
        }
        public string GetManufacturer()
        {
            return device.DeviceHwData.Manufacturer ?? "N/A";
        }

        public string GetFwRevision()
        {
            return device.DeviceHwData.FwRevision ?? "N/A";
        }

        public string GetSwRevision()
        {
            return device.DeviceHwData.SwRevision ?? "N/A";
        }

        public string GetHwRevision()
        {
            return device.DeviceHwData.HwRevision ?? "N/A";
        }

        public string GetSerial()
        {
            return device.DeviceHwData.Serial ?? "N/A";
        }

        public string GetModel()
        {
            return device.DeviceHwData.Model ?? "N/A";
        }

        public string GetLocation()
        {
            return device.DeviceHwData.Location ?? "N/A";
        }
    }
}
