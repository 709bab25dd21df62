/*
 * Protection levels 0 to 3. EncryptionAndAuthentication (3) equals Authentication (1) and
 * Encryption (2) combined.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    internal enum WclBleGattProtectionLevel
    {
        None = 0,
        Authentication = 1,
        Encryption = 2,
        EncryptionAndAuthentication = 3
    }
}
