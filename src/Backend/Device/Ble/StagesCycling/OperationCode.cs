/*
 * SetSystemWeight is an alias that holds the same value, 3, as GetSetWeight.
 */
namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    public enum OperationCode
    {
        GetSetWeight = 3,
        SetSystemWeight = GetSetWeight
    }
}
