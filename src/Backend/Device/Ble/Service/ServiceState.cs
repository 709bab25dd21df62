/*
 * States of a service: Preparing (0), Ready (1) or Failed (2).
 */
namespace Sydenor.Backend.Device.Ble.Service
{
    public enum ServiceState
    {
        Preparing,
        Ready,
        Failed
    }
}
