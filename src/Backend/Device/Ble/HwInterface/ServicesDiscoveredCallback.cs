/*
 * Receives the peripheral whose services were discovered and, inside the response, the list of
 * those services.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public delegate void ServicesDiscoveredCallback(
        IBleHwInterface hwInterface,
        BlePeripheralInfo peripheral,
        BleResponse<List<BleServiceInfo>> response);
}
