namespace Sydenor.Backend.Device.Ble.HwInterface
{
    // This is quite the same as the C++ Bridge
    public static class HwInterfaceConst
    {
        /// <summary>
        /// Status strings compared with text from the native bridge, so they must match it
        /// character for character.
        /// </summary>
        public const string BleMessageStatusSuccess = "BleMessageStatusSuccess";
        public const string BleMessageStatusError   = "BleMessageStatusError";
    }
}
