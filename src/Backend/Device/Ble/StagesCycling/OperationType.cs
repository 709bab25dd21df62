/*
 * Whether a weight operation reads (0) or writes (1).
 */
namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    public enum OperationType
    {
        GetWeight = 0,
        SetWeight = 1
    }
}
