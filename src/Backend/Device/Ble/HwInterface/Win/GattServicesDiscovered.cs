/*
 * Passes the GATT thread and, inside its response, the list of discovered services.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    internal delegate void GattServicesDiscovered(WclBleGattThread gatt, BleResponse<List<BleServiceInfo>> response);
}
