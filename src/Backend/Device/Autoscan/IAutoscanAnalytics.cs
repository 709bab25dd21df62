using System.Collections.Generic;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;

namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// Collects what one automatic scan found and assigned, and sends it when the scan ends.
    /// </summary>
    public interface IAutoscanAnalytics
    {
        void StartDeviceScan(AutoscanStartFromType from, IEnumerable<ConnectionInterface> interfaces);

        void Cancel();

        void Done(BaseDeviceSet deviceSet);

        void AddAvailableDevice(DeviceInfo device);

        void AddFailDevice(BaseDevice device);

        void AddFailDevice(DeviceInfo device);

        void SetReceivedPower(double watts);
    }
}
