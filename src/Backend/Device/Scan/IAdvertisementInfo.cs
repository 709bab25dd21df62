using System.Runtime.CompilerServices;

namespace Sydenor.Backend.Device.Scan
{
    /// <summary>
    /// Advertisement data from one scan hit.
    /// </summary>
    public interface IAdvertisementInfo
    {
        /// <summary>
        /// Peripheral's Received Signal Strength Indication in dBm
        /// </summary>
        int Rssi { get; }
        /// <summary>
        /// Combines a later advertisement with this one and returns the result.
        /// </summary>
        IAdvertisementInfo Merge(IAdvertisementInfo newInfo);
        DeviceInfo CreateDeviceInfo();
    }
}
