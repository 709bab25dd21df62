/*
 * Declares the P/Invoke entry points of the native BLE plugin, all with the StdCall convention.
 * ManagerOpen hands out the radio handle that the watcher and GATT calls take. GattConnect hands
 * out the client handle used by every later GATT read, subscribe and write. Callbacks are
 * marshalled as native function pointers, so the delegates passed in must stay referenced for as
 * long as the plugin may call them.
 */
using System;
using System.Runtime.InteropServices;
using Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    /// <summary>
    /// Entry points of the native BLE plugin for the radio, the advertisement watcher and GATT
    /// connections. Every call returns a WCL result code, zero for success.
    /// </summary>
    internal static class WclBleNative
    {
        /// <summary>
        /// Resolved by file name at the first call, so the DLL must be found on the process's
        /// library search path.
        /// </summary>
        private const string Library = "WclBlePluginCPP.dll";

        /// <summary>
        /// An advertisement packet; name is a UTF-16 string or null.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void InfoPacketCallback(long address, long timestamp, sbyte rssi, IntPtr name, int packetType, byte flags);

        /// <summary>
        /// A service UUID carried by an advertisement.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void UuidPacketCallback(long address, long timestamp, sbyte rssi, Guid uuid);

        /// <summary>
        /// A notified value of a subscribed characteristic.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void ValueChangedCallback(ushort handle, IntPtr value, uint length);

        /// <summary>
        /// The radio handle written here is the one passed to RadioIsOn, WatcherStart and
        /// GattConnect.
        /// </summary>
        [DllImport(Library, EntryPoint = "WCLManagerOpen", CallingConvention = CallingConvention.StdCall)]
        internal static extern int ManagerOpen(out IntPtr radio);

        [DllImport(Library, EntryPoint = "WCLManagerClose", CallingConvention = CallingConvention.StdCall)]
        internal static extern int ManagerClose();

        /// <summary>
        /// Marshalled as a one-byte bool, matching the native return type.
        /// </summary>
        [DllImport(Library, EntryPoint = "WCLRadioIsOn", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool RadioIsOn(IntPtr radio);

        /// <summary>
        /// Takes no watcher handle, and WatcherStop takes no argument either; the plugin runs one
        /// scan, started and stopped as a whole.
        /// </summary>
        [DllImport(Library, EntryPoint = "WCLWatcherStart", CallingConvention = CallingConvention.StdCall)]
        internal static extern int WatcherStart(IntPtr radio, InfoPacketCallback info, UuidPacketCallback uuid);

        [DllImport(Library, EntryPoint = "WCLWatcherStop", CallingConvention = CallingConvention.StdCall)]
        internal static extern int WatcherStop();

        /// <summary>
        /// The changed callback receives every notification of characteristics later subscribed on
        /// this client.
        /// </summary>
        [DllImport(Library, EntryPoint = "WCLGattConnect", CallingConvention = CallingConvention.StdCall)]
        internal static extern int GattConnect(IntPtr radio, long address, ValueChangedCallback changed, out IntPtr client);

        [DllImport(Library, EntryPoint = "WCLGattDisconnect", CallingConvention = CallingConvention.StdCall)]
        internal static extern int GattDisconnect(IntPtr client);

        [DllImport(Library, EntryPoint = "WCLGattReadServices", CallingConvention = CallingConvention.StdCall)]
        internal static extern int GattReadServices(IntPtr client, out GattServices services);

        [DllImport(Library, EntryPoint = "WCLGattReadCharacteristics", CallingConvention = CallingConvention.StdCall)]
        internal static extern int GattReadCharacteristics(IntPtr client, ref GattService service, out GattCharacteristics characteristics);

        /// <summary>
        /// The plugin writes at most size bytes into buffer and reports the count in length; only
        /// that many bytes are valid.
        /// </summary>
        [DllImport(Library, EntryPoint = "WCLGattReadValue", CallingConvention = CallingConvention.StdCall)]
        internal static extern int GattReadValue(IntPtr client, ref GattCharacteristic characteristic, [Out] byte[] buffer, uint size, out uint length);

        [DllImport(Library, EntryPoint = "WCLGattSubscribe", CallingConvention = CallingConvention.StdCall)]
        internal static extern int GattSubscribe(IntPtr client, ref GattCharacteristic characteristic);

        /// <summary>
        /// The characteristic is passed by ref in the struct form that GattReadCharacteristics
        /// returned.
        /// </summary>
        [DllImport(Library, EntryPoint = "WCLGattWriteValue", CallingConvention = CallingConvention.StdCall)]
        internal static extern int GattWriteValue(IntPtr client, ref GattCharacteristic characteristic, byte[] data, uint length);
    }
}
