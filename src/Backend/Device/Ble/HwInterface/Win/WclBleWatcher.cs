/*
 * Wraps the native advertisement watcher in a start/stop object. The plugin's raw callbacks are
 * turned into managed events with a decoded name and an advertisement-type enum. Active tracks
 * whether a scan is running, so repeated starts and stops cost nothing.
 */
using System;
using System.Runtime.InteropServices;
using Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    /// <summary>
    /// Scans for advertisements on a radio and hands each packet to the callbacks set.
    /// </summary>
    internal class WclBleWatcher : IDisposable
    {
        internal delegate void InfoPacketDelegate(object sender, long address, long timestamp, sbyte rssi, string name, WclBleAdvertisementType packetType, byte flags);

        internal delegate void UuidPacketDelegate(object sender, long address, long timestamp, sbyte rssi, Guid uuid);

        // Held here so the native plugin's function pointers stay valid while scanning.
        private readonly WclBleNative.InfoPacketCallback infoCallback;
        private readonly WclBleNative.UuidPacketCallback uuidCallback;

        public WclBleWatcher()
        {
            infoCallback = OnInfoPacket;
            uuidCallback = OnUuidPacket;
        }

        public InfoPacketDelegate InfoPacketReceived { get; set; }

        public UuidPacketDelegate UuidPacketReceived { get; set; }

        public bool Active { get; private set; }

        /// <summary>
        /// Calling again while a scan runs returns success without touching the plugin, and may
        /// pass a different radio that is then ignored.
        /// </summary>
        public int StartScan(IntPtr radio)
        {
            if (Active)
            {
                return WclBleErrors.WCL_E_BLE_SUCCESS;
            }
            int err = WclBleNative.WatcherStart(radio, infoCallback, uuidCallback);
            // Active becomes true only when the plugin reported success; a failed start leaves it
            // false and hands the error code back.
            Active = WclBleErrors.IsSuccessCode(err);
            return err;
        }

        public int StopScan()
        {
            if (!Active)
            {
                return WclBleErrors.WCL_E_BLE_SUCCESS;
            }
            // Active is cleared before the native stop, so it is false whatever the stop returns.
            Active = false;
            return WclBleNative.WatcherStop();
        }

        public void Dispose()
        {
            StopScan();
        }

        private void OnInfoPacket(long address, long timestamp, sbyte rssi, IntPtr name, int packetType, byte flags)
        {
            // A null name pointer stays a null name. Otherwise the UTF-16 text is copied into a
            // managed string before the callback returns, and the packet type is cast without
            // range checking.
            InfoPacketReceived?.Invoke(this, address, timestamp, rssi, name == IntPtr.Zero ? null : Marshal.PtrToStringUni(name), (WclBleAdvertisementType)packetType, flags);
        }

        private void OnUuidPacket(long address, long timestamp, sbyte rssi, Guid uuid)
        {
            UuidPacketReceived?.Invoke(this, address, timestamp, rssi, uuid);
        }
    }
}
