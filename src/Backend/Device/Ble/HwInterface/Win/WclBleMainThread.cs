/*
 * Runs the shared BLE manager and advertisement watcher on a worker thread and owns one
 * WclBleGattThread per peripheral. SetUpWorkerThread opens the manager and wires the watcher
 * callbacks, which are forwarded to subscribers through exception-guarded SafeInvoke wrappers;
 * scanning is started and stopped through queued actions. GATT threads are created against the
 * manager's radio and kept in a table guarded by gLocker. They leave that table either when they
 * report their own stop or when the main thread shuts them all down during clean-up.
 */
using Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    internal class WclBleMainThread : WclBleThread
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleHwInterface;
        private static bool Info => Log.IsInfoEnabled;
        internal delegate void ManagerStatusChangedCallback(WclBleMainThread thread, WclBleManagerStatus status);
        /// <summary>
        /// Every access holds gLocker, since the stop callback runs from each GATT thread's
        /// clean-up while creation and lookup come from callers.
        /// </summary>
        private readonly Dictionary<BlePeripheralInfo, WclBleGattThread> gattClients = new Dictionary<BlePeripheralInfo, WclBleGattThread>();
        private readonly object gLocker = new object();

        public delegate void WclAdvertisementPacketDelegate(WclBleMainThread sender, long address, string name, int rssi, WclBleAdvertisementType packetType, Guid? service);

        private WeakEvent<WclAdvertisementPacketDelegate> scanInfoReceived;

        private WeakEvent<ManagerStatusChangedCallback> managerStatusChanged;

        private WeakEvent<GattThreadStopped> gattThreadStopped;

        private WclBleManager wclManager;
        private WclBleWatcher wclWatcher;

        internal WclBleMainThread()
        {
            if (Info)
            {
                Log.Info("Wcl manager main thread created -> WCL messaging model set to APC");
            }
            // Sets the messaging model the log line reports before any manager or watcher exists.
            WclAlertableWait.SetApcSync();
        }

        public event WclAdvertisementPacketDelegate ScanInfoReceived
        {
            add => scanInfoReceived += value;
            remove => scanInfoReceived -= value;
        }

        public event GattThreadStopped GattThreadStopped
        {
            add => gattThreadStopped += value;
            remove => gattThreadStopped -= value;
        }

        public event ManagerStatusChangedCallback ManagerStatusChanged
        {
            add => managerStatusChanged += value;
            remove => managerStatusChanged -= value;
        }

        private void OnManagerStatusChanged(WclBleManager manager, WclBleManagerStatus status)
        {
            SafeInvoke(managerStatusChanged, this, status);
        }

        /// <summary>
        /// Info packets carry a name and packet type but no service UUID, so null is passed for it;
        /// unlike the GATT events, these are not posted to the UI thread.
        /// </summary>
        private void OnInfoPacketReceived(object sender, long address, long timestamp, sbyte rssi, string name, WclBleAdvertisementType packetType, byte flags)
        {
            SafeInvoke(scanInfoReceived, this, address, name, rssi, packetType, null);
        }

        /// <summary>
        /// UUID packets carry no name or type, so they are forwarded with a null name and the
        /// Unknown type.
        /// </summary>
        private void OnUuidPacketReceived(object sender, long address, long timestamp, sbyte rssi, Guid uuid)
        {
            SafeInvoke(scanInfoReceived, this, address, null, rssi, WclBleAdvertisementType.Unknown, uuid);
        }

        /// <summary>
        /// Needs wclManager to exist, because the new thread takes its radio handle; this method
        /// does not start the thread.
        /// </summary>
        public WclBleGattThread CreateGattThread(BlePeripheralInfo info)
        {
            lock(gLocker)
            {
                if (!gattClients.ContainsKey(info))
                {
                    WclBleGattThread gt = new WclBleGattThread(info, wclManager.Radio, GattThreadStoppedCallback);
                    gattClients[info] = gt;
                    return gt;
                }
            }
            // Reached only when the peripheral already has a thread; the check and the insert
            // share one lock, so two callers cannot both create one.
            throw new ArgumentException(string.Format("GATT thread for given peripheral info {0} already exists", info));
        }

        public WclBleGattThread GetGattThread(BlePeripheralInfo info)
        {
            lock(gLocker)
            {
                return gattClients.ContainsKey(info) ? gattClients[info] : null;
            }
        }

        public bool StartWatcher()
        {
            // The boolean comes from EnqueueAction; the scan itself starts later inside the queued
            // action.
            return EnqueueAction(() =>
            {
                wclWatcher.StartScan(wclManager.Radio);
            });
        }

        public bool StopWatcher()
        {
            return EnqueueAction(() =>
            {
                wclWatcher.StopScan();
            });
        }

        protected override void SetUpWorkerThread()
        {
            if (Debug)
            {
                Log.Debug("Starting WCL BLE manager worker thread procedure");
            }
            wclManager = new WclBleManager() { ManagerStatusChanged = OnManagerStatusChanged };
            int err = wclManager.Open();
            // A failed Open is only logged; the watcher is still created and set-up continues.
            if (err != WclBleErrors.WCL_E_BLE_SUCCESS)
            {
                Log.Error(string.Format("WCL BLE Manager Open failed: 0x{0:X8}", err));
            }
            wclWatcher = new WclBleWatcher()
            {
                InfoPacketReceived = OnInfoPacketReceived,
                UuidPacketReceived = OnUuidPacketReceived
            };
        }

        protected override void CleanUpWorkerThread()
        {
            if (Debug)
            {
                Log.Debug("Terminating worker thread procedure for WCL BLE manager");
            }
            // Watcher callbacks are detached first, so no packet events are forwarded during
            // teardown.
            wclWatcher.InfoPacketReceived = null;
            wclWatcher.UuidPacketReceived = null;
            if (wclWatcher.Active)
            {
                wclWatcher.StopScan();
            }

            // GATT threads are stopped before the manager is closed.
            StopGattThreads();

            if (wclManager.Active)
            {
                // The status callback is detached before Close, so any status change during
                // closing reaches no subscriber.
                wclManager.ManagerStatusChanged = null;
                wclManager.Close();
            }

            ProcessPendingAPCMessages();
            wclWatcher.Dispose();
            wclManager.Dispose();
            wclManager = null;
            wclWatcher = null;
        }

        private void GattThreadStoppedCallback(WclBleGattThread gattThread)
        {
            // True when this call removed the entry; the event fires only then, so threads already
            // taken out by StopGattThreads raise no GattThreadStopped.
            bool notRemoved = false;
            lock (gLocker)
            {
                if(Debug)
                {
                    Log.Debug(String.Format("GATT thread object for device {0} stopped", gattThread.Peripheral));
                }
                if(gattClients.ContainsKey(gattThread.Peripheral))
                {
                    gattClients.Remove(gattThread.Peripheral);
                    notRemoved = true;
                }
            }
            if (notRemoved)
            {
                // Raised after the lock is released, so subscribers never run while gLocker is
                // held.
                SafeInvoke(gattThreadStopped, this, gattThread);
            }
        }

        private void StopGattThreads()
        {
            WclBleGattThread[] gtList;
            lock (gLocker)
            {
                if (gattClients.Count == 0)
                {
                    return;
                }
                // The threads are copied and the table is cleared under the lock, then stopped
                // after it is released; each thread's stop callback then finds no entry and raises
                // no event.
                gtList = gattClients.Values.ToArray<WclBleGattThread>();
                gattClients.Clear();
            }
            gtList.ForEach(gt => gt.Stop());
        }

        private static void SafeInvoke(WeakEvent<ManagerStatusChangedCallback> callback, WclBleMainThread thread, WclBleManagerStatus status)
        {
            // Arguments are packed in delegate order for ExceptionUtils.SafeInvoke, which also
            // receives Log.
            ExceptionUtils.SafeInvoke(callback, new object[] {thread, status}, Log);
        }

        private static void SafeInvoke(WeakEvent<WclAdvertisementPacketDelegate> callback, object sender, long address, string name, sbyte rssi, WclBleAdvertisementType packetType, Guid? service)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { sender, address, name, rssi, packetType, service }, Log);
        }

        private static void SafeInvoke(WeakEvent<GattThreadStopped> callback, WclBleMainThread thread, WclBleGattThread gatt)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] {thread, gatt}, Log);
        }
    }
}
