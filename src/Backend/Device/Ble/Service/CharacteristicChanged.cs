/*
 * Receives a service and the new characteristic value it reports.
 */
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.Service
{
    public delegate void CharacteristicChanged(BleService service, BaseCharacteristicValue value);
}
