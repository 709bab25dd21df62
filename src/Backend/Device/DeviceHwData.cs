using Sydenor.Backend.Device.Ble.DeviceInformation;
using UnityEngine;

namespace Sydenor.Backend.Device
{
    // This class intentionally not inherit from BaseDevice
    /// <summary>
    /// A set of fields with the device's HW Data
    /// </summary>
    public class DeviceHwData
    {
        public int? Battery { get; internal set; }

        public PnPId? PnPId { get; internal set; }

        public string Manufacturer { get; internal set; }

        public string Model { get; internal set; }

        public string Serial { get; internal set; }

        public string FwRevision { get; internal set; }

        public string HwRevision { get; internal set; }

        public string SwRevision { get; internal set; }

        public string Location { get; internal set; }
    }
}
