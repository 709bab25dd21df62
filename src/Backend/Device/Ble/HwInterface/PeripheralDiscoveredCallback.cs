/*
 * Receives the advertisement data found during a scan.
 */
using Sydenor.Backend.Device.Ble.Scan;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public delegate void PeripheralDiscoveredCallback(IBleHwInterface hwInterface, BleAdvertisementInfo advInfo);
}
