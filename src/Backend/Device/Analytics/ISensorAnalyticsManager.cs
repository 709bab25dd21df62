using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Analytics
{
    /// <summary>
    /// Sensor events: scans, connections made by the user, failed connections and automatic
    /// connections. The Started calls mark when a scan or connection began, for the durations sent.
    /// </summary>
    public interface ISensorAnalyticsManager
    {
        void ScanStarted();

        void ConnectionStarted();

        Task CreateAndSendSensorScanAsync(IEnumerable<DeviceInfo> devices, IEnumerable<ConnectionInterface> interfaces);

        Task CreateAndSendSensorConnectionAsync(DeviceSourceType sourceType, ConnectionInterface connectionInterface, string deviceName);

        Task CreateAndSendSensorConnectionFailedAsync(DeviceSourceType sourceType, ConnectionInterface connectionInterface, string deviceName, bool userCancelled);

        Task CreateAndSendAutoConnectionAsync(BaseDeviceSet deviceSet, IEnumerable<ConnectionInterface> interfaces, bool userCancelled);
    }
}
