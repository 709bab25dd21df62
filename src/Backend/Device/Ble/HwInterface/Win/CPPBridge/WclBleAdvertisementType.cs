/*
 * Kinds of advertisement, numbered by declaration order from ConnectableUndirected (0) to Unknown
 * (5).
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    internal enum WclBleAdvertisementType
    {
        ConnectableUndirected,
        ConnectableDirected,
        ScannableUndirected,
        NonConnectableUndirected,
        ScanResponse,
        Unknown
    }
}
