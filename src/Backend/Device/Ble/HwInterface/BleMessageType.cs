/*
 * Kinds of message from the hardware interface, numbered by declaration order from Log at 0 to
 * CharacteristicNotificationEnabled at 11.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public enum BleMessageType
    {
        Log = 0,
        HwInterfaceDeInitialized,
        HwInterfaceError,
        ManagerStateUpdated,
        PeripheralDiscovered,
        PeripheralConnected,
        PeripheralDisconnected,
        ServicesDiscovered,
        CharacteristicsDiscovered,
        CharacteristicUpdated,
        CharacteristicWrote,
        CharacteristicNotificationEnabled
    }
}
