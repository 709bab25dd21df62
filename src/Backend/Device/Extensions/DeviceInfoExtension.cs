/*
 * Formats a DeviceInfo as its address, followed by its interface and name in brackets, for debug
 * output.
 */
namespace Sydenor.Backend.Device.Extensions {
    public static class DeviceInfoExtension {
        public static string DebugString(this DeviceInfo info) {
            return $"{info.Address} [{info.Interface}, {info.Name}]";
        }
    }
}
