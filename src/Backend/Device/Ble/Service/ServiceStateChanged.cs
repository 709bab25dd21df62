/*
 * Receives a service and the state it has moved to.
 */
namespace Sydenor.Backend.Device.Ble.Service
{
    public delegate void ServiceStateChanged(BleService service, ServiceState state);
}
