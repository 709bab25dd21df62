/*
 * Receives a service whose capabilities were updated.
 */
namespace Sydenor.Backend.Device.Ble.Service
{
    public delegate void ServiceCapabilitiesUpdated(BleService service);
}
