/*
 * Builds device log lines in a fixed layout of device, service, characteristic and message,
 * separated by " / ", with "-" filling each slot a log source lacks. Service and characteristic
 * strings are prefixed by their peripheral, so a characteristic line reads Name[address] / service
 * / characteristic / message.
 */
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Logging {

    public static class DeviceLogFormatter
    {
        public static string Format(DeviceInfo info, string message) => info.ToLogString() + " / - / - / " + message;
        public static string Format(BlePeripheralInfo peripheral, string message) => peripheral.ToLogString() + " / - / - / " + message;
        public static string Format(BleServiceInfo service, string message) => service.ToLogString() + " / - / " + message;
        public static string Format(BleCharacteristicInfo characteristic, string message) => characteristic.ToLogString() + " / " + message;

        /// <summary>
        /// A null or empty name leaves just the bracketed address, e.g. "[addr]".
        /// </summary>
        public static string ToLogString(this DeviceInfo info) => (string.IsNullOrEmpty(info.Name) ? "" : info.Name) + "[" + info.Address + "]";

        public static string ToLogString(this BlePeripheralInfo info) => (string.IsNullOrEmpty(info.Name) ? "" : info.Name) + "[" + info.Address + "]";

        public static string ToLogString(this BleServiceInfo info) => info.Peripheral.ToLogString() + " / " + $"{info}";

        public static string ToLogString(this BleCharacteristicInfo info) => info.Peripheral.ToLogString() + " / " + $"{info.Service} / " + $"{info}";

    }
}
