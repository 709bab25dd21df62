/*
 * Builds an analytics record for a device scan. Each With method returns an IScanDeviceAnalytics
 * so calls can be chained, and SendAsync sends the result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Scan
{
    public interface IScanDeviceAnalytics
    {
        IScanDeviceAnalytics WithAvailableDevices(List<DeviceInfo> infos);
        IScanDeviceAnalytics WithSourceAndInterface(DeviceSourceType sourceType, IEnumerable<ConnectionInterface> deviceInterfaces);
        IScanDeviceAnalytics WithFinalDevice(AbstractDevice device, DeviceSourceType assignedSourceTypes);
        IScanDeviceAnalytics WithOriginalDevice(AbstractDevice device);
        /// <summary>
        /// When no argument is given, failedAttempts defaults to 1.
        /// </summary>
        IScanDeviceAnalytics WithFailedAttempts(int failedAttempts = 1);
        IScanDeviceAnalytics WithTimeSpent();
        Task SendAsync();
    }
}
