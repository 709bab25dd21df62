/*
 * Connects to, discovers, reads, writes and subscribes to BLE peripherals on Windows through a
 * native-backed main thread (WclBleMainThread) that runs a scan watcher and one GATT thread per
 * peripheral. Public operations register callbacks in the inherited callbacks store, then start
 * work on the peripheral's GATT thread; results come back through GATT events, which remove and
 * invoke those callbacks and raise the shared events. A connect request is served directly when a
 * GATT thread exists or the peripheral advertised recently; otherwise it waits in a scan-connect
 * set until the watcher sees the device. The scan watcher is shared between discovery scans and
 * scan-connect requests, and it is only stopped when neither needs it. The interop class at the
 * end declares native wait and APC entry points in the same plugin library.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils;
using NLog;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{

    /// <summary>
    /// Singleton hardware interface; callers obtain it through GetInterface rather than the private
    /// constructor.
    /// </summary>
    public sealed class BleWinHwInterface : BaseBleHwInterface
    {

        // ReSharper disable InconsistentNaming
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Current singleton; cleared by DoDispose so the next GetInterface builds a fresh instance
        /// with a new main thread.
        /// </summary>
        private static BleWinHwInterface hwInterface = null;
        /// <summary>
        /// Advertisement cache keyed by the 12-digit hex address string; it holds a single
        /// WinBlePeripheralInfo per address plus when that address last sent a connectable packet.
        /// </summary>
        private readonly Dictionary<string, PeripheralAdvertising> pCache = new Dictionary<string, PeripheralAdvertising>();
        /// <summary>
        /// Peripherals whose existing GATT thread could not take new work; their advertisements are
        /// ignored until GattThreadStopped removes them, so a connect is not attempted while the
        /// old session is still closing.
        /// </summary>
        private readonly HashSet<BlePeripheralInfo> pendingConnectionRequests = new HashSet<BlePeripheralInfo>();
        /// <summary>
        /// Peripherals waiting for any advertisement from the watcher before a GATT thread is
        /// created and connected.
        /// </summary>
        private readonly HashSet<BlePeripheralInfo> scanConnect = new HashSet<BlePeripheralInfo>();

        private WclBleMainThread wclMainThread;

        private BleWinHwInterface()
        {
            // The error code table is filled before the main thread starts, so results from native
            // calls can be turned into messages as soon as work begins.
            WclBleErrorsExtension.InitializeErrorCodeTable();

            wclMainThread = new WclBleMainThread();
            // Handlers are attached before Start so that events the thread raises once running
            // reach this instance.
            wclMainThread.ScanInfoReceived += WatcherScanInfoReceived;
            wclMainThread.ManagerStatusChanged += ManagerStatusChanged;
            wclMainThread.GattThreadStopped += GattThreadStopped;
            wclMainThread.Start();
        }

        /// <summary>
        /// Debug logging needs both the logger's debug level and the BLE config flag.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleHwInterface;

        private static bool Info => Log.IsInfoEnabled;

        public static BleWinHwInterface GetInterface()
        {
            // Lazily created on the first call and reused afterwards; after DoDispose it is
            // rebuilt on the next call.
            return hwInterface ?? (hwInterface = new BleWinHwInterface());
        }


        protected override void DoConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback)
        {
            // The callback is stored first on every path, so whichever route eventually connects
            // (direct, after scanning, or after a pending session closes) finds it through
            // ConnectInternal or GattConnected.
            callbacks.Add(peripheral, callback);

            // we connect to this device after watcher receives advertisement info
            if (scanConnect.Contains(peripheral))
            {
                // A scan-connect is already waiting for this peripheral; the new callback just
                // joins it and is invoked when the advertisement arrives.
                return;
            }

            var gattClient = wclMainThread.GetGattThread(peripheral);

            // we don't know peripherall yet - need to start watcher, search known peripherals or implement connection by address
            if (gattClient == null)
            {
                // Known means an advertisement with a connectable type arrived within five
                // seconds, e.g. seen at 10 s and asked at 13 s, so a GATT thread is created and
                // connected without scanning.
                if (IsKnownPeripheral(peripheral))
                {
                    gattClient = SetUpGattClient(peripheral);
                    ConnectInternal(gattClient);
                    return;
                }

                StartScanConnect(peripheral);
                return;
            }

            // A thread that cannot take work still holds an old session; the peripheral is marked
            // pending and also queued for scan-connect, so once GattThreadStopped clears pending,
            // the next advertisement starts the connect.
            if (gattClient.CanLoadWork)
            {
                ConnectInternal(gattClient);
            }
            else
            {
                // existing session that needs to close first, try again later
                pendingConnectionRequests.Add(peripheral);
                StartScanConnect(peripheral);
            }
        }

        protected override void DoDisconnectPeripheral(BlePeripheralInfo peripheral,
                                                       PeripheralDisconnectedCallback callback)
        {
            var gattClient = wclMainThread.GetGattThread(peripheral);
            var peripheralFound = gattClient != null;

            // With a usable GATT session, any stored callbacks are replaced by just this one and
            // the result arrives later via GattDisconnected.
            if (peripheralFound && gattClient.CanLoadWork)
            {
                callbacks.Clear(peripheral);
                callbacks.Add(peripheral, callback);
                gattClient.Disconnect();
            }
            else if (scanConnect.Contains(peripheral))
            {
                // Cancelling a connect that never got past scanning: the watcher may stop, and
                // success is reported synchronously to stored disconnect callbacks, the given
                // callback and the disconnected event.
                scanConnect.Remove(peripheral);
                StopWatcherIfNeeded();

                var response = new BleResponse {IsSuccess = true};
                callbacks.GetCallbacks<PeripheralDisconnectedCallback>(peripheral).ForEach(c => c(this, peripheral, response));
                callback?.Invoke(this, peripheral, response);
                SafeInvoke(peripheralDisconnectedEvent, this, peripheral, response);
            }
            else
            {
                // Neither connected nor scanning: failure is reported through the same three
                // channels.
                Log.Error($"Try do disconnect unknown device {peripheral}");
                var response = new BleResponse {IsSuccess = false};
                callbacks.GetCallbacks<PeripheralDisconnectedCallback>(peripheral).ForEach(c => c(this, peripheral, response));
                callback?.Invoke(this, peripheral, response);
                SafeInvoke(peripheralDisconnectedEvent, this, peripheral, response);
            }

            // Done on every branch so a later advertisement is not held back by a stale pending
            // entry.
            pendingConnectionRequests.Remove(peripheral);
        }

        protected override void DoDiscoverCharacteristic(BleServiceInfo service,
                                                         CharacteristicsDiscoveredCallback callback)
        {
            var gattClient = wclMainThread.GetGattThread(service.Peripheral);
            // Only a running GATT thread accepts work; the callback is keyed by service so the
            // matching GattCharacteristicsDiscovered event finds it.
            if (gattClient != null && gattClient.IsRunning)
            {
                callbacks.Add(service, callback);
                var resultCode = gattClient.DiscoverCharacteristics(service);

                // On success the result arrives asynchronously through the
                // GattCharacteristicsDiscovered event.
                if (WclBleErrors.IsSuccessCode(resultCode))
                {
                    return;
                }

                var response = new BleResponse<List<BleCharacteristicInfo>>
                               {
                                   IsSuccess = false,
                                   Error = new BleHwInterfaceError(resultCode, "WclBleGattClientErrorDomain",
                                                                   $"Error discovering characteristics - {resultCode}")
                               };

                // A failure to start is fed through the event handler itself, so the callback just
                // registered is removed and invoked exactly like an asynchronous failure.
                GattCharacteristicsDiscovered(gattClient, service, response);
            }
            else
            {
                if (Debug)
                {
                    Log.Debug("Called DiscoverCharacteristic method for peripheral in invalid state. " +
                              $"GATT not connected or terminating\n{service.Peripheral}");
                }

                // In the invalid-state path the passed callback is not registered; failure goes to
                // callbacks of this type stored under the peripheral.
                callbacks.GetCallbacks<CharacteristicsDiscoveredCallback>(service.Peripheral)
                        .ForEach(s => s(this,service, new BleResponse<List<BleCharacteristicInfo>>{IsSuccess = false}));
            }
        }

        protected override void DoDiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback)
        {
            var gattClient = wclMainThread.GetGattThread(peripheral);
            if (gattClient != null && gattClient.IsRunning)
            {
                // Same pattern as characteristic discovery, but keyed by peripheral because
                // GattServicesDiscovered looks callbacks up by the GATT thread's peripheral.
                callbacks.Add(peripheral, callback);
                var resultCode = gattClient.DiscoverServices();

                if (WclBleErrors.IsSuccessCode(resultCode))
                {
                    return;
                }

                var response = new BleResponse<List<BleServiceInfo>>
                               {
                                   IsSuccess = false,
                                   Error = new BleHwInterfaceError(resultCode, "WclBleGattClientErrorDomain",
                                                                   $"Error discovering services - {resultCode}")
                               };

                GattServicesDiscovered(gattClient, response);
            }
            else
            {
                if (Debug)
                {
                    Log.Debug("Called DiscoverServices method for peripheral in invalid state. " +
                              $"GATT not connected or terminating\n{peripheral}");
                }

                callbacks.GetCallbacks<ServicesDiscoveredCallback>(peripheral)
                         .ForEach(s => s(this, peripheral, new BleResponse<List<BleServiceInfo>>{IsSuccess = false}));
            }
        }

        protected override void DoDispose()
        {
            // Handlers are detached before Stop so that events raised while the main thread shuts
            // down do not reach this disposed instance.
            wclMainThread.ScanInfoReceived -= WatcherScanInfoReceived;
            wclMainThread.ManagerStatusChanged -= ManagerStatusChanged;
            wclMainThread.GattThreadStopped -= GattThreadStopped;
            wclMainThread.Stop();
            wclMainThread = null;
            // Clearing the static lets GetInterface construct a new interface and main thread
            // later.
            hwInterface = null;
            pendingConnectionRequests.Clear();
        }

        protected override BlePeripheralInfo DoGetPeripheral(string address)
        {
            // Returns null for null or empty addresses; otherwise a new unnamed info object that
            // is not taken from the advertisement cache.
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            return new WinBlePeripheralInfo(address, null);
        }

        protected override void DoReadCharacteristic(BleCharacteristicInfo characteristic,
                                                     CharacteristicReadCallback callback)
        {
            var gattClient = wclMainThread.GetGattThread(characteristic.Peripheral);
            // Callback keyed by characteristic; the read result comes back through
            // GattCharacteristicRead, which also raises the read event.
            if (gattClient != null && gattClient.IsRunning)
            {
                callbacks.Add(characteristic, callback);
                var resultCode = gattClient.ReadCharacteristicValue(characteristic);

                if (WclBleErrors.IsSuccessCode(resultCode))
                {
                    return;
                }

                var response = new BleResponse<byte[]>
                               {
                                   IsSuccess = false,
                                   Error = new BleHwInterfaceError(resultCode, "WclBleGattClientErrorDomain",
                                                                   $"Error reading characteristic - {resultCode}")
                               };

                GattCharacteristicRead(gattClient, characteristic, response);
            }
            else
            {
                if (Debug)
                {
                    Log.Debug("Called ReadCharacteristic method for peripheral in invalid state. " +
                              $"GATT not connected or terminating\n{characteristic.Peripheral}");
                }

                callbacks.GetCallbacks<CharacteristicReadCallback>(characteristic.Peripheral)
                         .ForEach(s => s(this, characteristic, new BleResponse<byte[]>{IsSuccess = false}));
            }
        }

        protected override void DoReleasePeripheral(BlePeripheralInfo peripheral)
        {
            // Callbacks are cleared first, then the GATT handlers are detached before the thread
            // is stopped, so no late events for this peripheral invoke anything.
            CleanUpPeripheral(peripheral);

            var gattThread = wclMainThread.GetGattThread(peripheral);
            if (gattThread != null)
            {
                CleanGattClient(gattThread);
                gattThread.Stop();
            }

            // Removing the peripheral from both sets lets StopWatcherIfNeeded stop the watcher
            // when no scan or other scan-connect remains.
            scanConnect.Remove(peripheral);
            pendingConnectionRequests.Remove(peripheral);
            StopWatcherIfNeeded();
        }

        protected override void DoScanForPeripheralsWithServices(List<Guid> serviceUuid,
                                                                 PeripheralDiscoveredCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback), "PeripheralDiscovered callback can not be null");
            }

            // Only one discovery callback is kept; a later scan replaces it, and
            // StopWatcherIfNeeded treats its presence as a reason to keep the watcher running.
            peripheralDiscoveredCallback = callback;
            wclMainThread.StartWatcher();
        }

        protected override void DoStopScan()
        {
            // Cleared before the check so the watcher stops unless scan-connect requests still
            // need it.
            peripheralDiscoveredCallback = null;
            StopWatcherIfNeeded();
        }

        protected override void DoSubscribeCharacteristic(BleCharacteristicInfo characteristic,
                                                          CharacteristicNotificationEnabledCallback callback)
        {
            var gattClient = wclMainThread.GetGattThread(characteristic.Peripheral);
            if (gattClient != null && gattClient.IsRunning)
            {
                callbacks.Add(characteristic, callback);
                var resultCode = gattClient.SubscribeCharacteristic(characteristic);

                if (WclBleErrors.IsSuccessCode(resultCode))
                {
                    return;
                }

                // The failure response is passed where a plain BleResponse is expected, so it
                // reaches the subscribe callbacks as a non-generic response.
                var response = new BleResponse<List<BleServiceInfo>>
                               {
                                   IsSuccess = false,
                                   Error = new BleHwInterfaceError(resultCode, "WclBleGattClientErrorDomain",
                                                                   $"Error subscribing characteristic - {resultCode}")
                               };

                GattCharacteristicSubscribed(gattClient, characteristic, response);
            }
            else
            {
                if (Debug)
                {
                    Log.Debug("Called SubscribeCharacteristic method for peripheral in invalid state. " +
                              $"GATT not connected or terminating\n{characteristic.Peripheral}");
                }

                callbacks.GetCallbacks<CharacteristicNotificationEnabledCallback>(characteristic.Peripheral)
                         .ForEach(s => s(this, characteristic, new BleResponse{IsSuccess = false}));
            }
        }

        /// <summary>
        /// Returns true only when the write was handed to the GATT thread; false means the
        /// callbacks have already been told of the failure.
        /// </summary>
        protected override bool DoWriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data,
                                                      BleCharacteristicWriteType writeType,
                                                      CharacteristicWroteCallback callback)
        {
            var gattClient = wclMainThread.GetGattThread(characteristic.Peripheral);
            if (gattClient != null && gattClient.IsRunning)
            {
                callbacks.Add(characteristic, callback);
                var resultCode = gattClient.WriteCharacteristic(characteristic, data);

                if (WclBleErrors.IsSuccessCode(resultCode))
                {
                    return true;
                }

                // The failure response carries the requested write type so callbacks can tell
                // which kind of write failed.
                var response = new BleResponse<BleCharacteristicWriteType>
                               {
                                   IsSuccess = false,
                                   Error = new BleHwInterfaceError(resultCode, "WclBleGattClientErrorDomain",
                                                                   $"Error write characteristic - {resultCode}"),
                                   Data = writeType
                               };

                GattCharacteristicWrote(gattClient, characteristic, response);
                return false;
            }

            if (Debug)
            {
                Log.Debug("Called WriteCharacteristic method for peripheral in invalid state. " +
                          $"GATT not connected or terminating\n{characteristic.Peripheral}");
            }

            callbacks.GetCallbacks<CharacteristicWroteCallback>(characteristic.Peripheral)
                     .ForEach(s => s(this, characteristic, new BleResponse<BleCharacteristicWriteType>{IsSuccess = false, Data = writeType}));

            return false;
        }

        /// <summary>
        /// Maps the native radio status; any status other than on, off or unknown becomes
        /// Unavailable.
        /// </summary>
        private static BleState StateFromNativeState(WclBleManagerStatus status)
        {
            switch (status)
            {
                case WclBleManagerStatus.RadioOn:
                    return BleState.On;
                case WclBleManagerStatus.RadioOff:
                    return BleState.Off;
                case WclBleManagerStatus.Unknown:
                    return BleState.Unknown;
                default:
                    return BleState.Unavailable;
            }
        }

        private BlePeripheralInfo AddOrUpdatePeripheral(string address, string name,
                                                        WclBleAdvertisementType packetType)
        {
            var currentTime = Clock.Now;

            // The first sighting creates the cache entry; later packets keep the same info object
            // and only change its name.
            if (!pCache.ContainsKey(address))
            {
                pCache[address] = new PeripheralAdvertising
                                  {
                                      PeripheralInfo = new WinBlePeripheralInfo(address, name),
                                  };
            }
            else if (!string.IsNullOrEmpty(name))
            {
                pCache[address].PeripheralInfo.SetName(name);
            }

            // Only connectable packet types refresh LastSeen, so IsKnownPeripheral trusts only
            // recent connectable adverts for a direct connect.
            if (packetType == WclBleAdvertisementType.ConnectableDirected || packetType == WclBleAdvertisementType.ConnectableUndirected)
            {
                // store only if has data
                pCache[address].LastSeen = currentTime;
            }

            return pCache[address].PeripheralInfo;
        }

        private void CleanGattClient(WclBleGattThread client)
        {
            // Detaches exactly the eight handlers attached in SetUpGattClient; both lists must be
            // kept in step.
            client.GattConnected -= GattConnected;
            client.GattDisconnected -= GattDisconnected;
            client.GattServicesDiscovered -= GattServicesDiscovered;
            client.GattCharacteristicsDiscovered -= GattCharacteristicsDiscovered;
            client.GattCharacteristicRead -= GattCharacteristicRead;
            client.GattCharacteristicChanged -= GattCharacteristicChanged;
            client.GattCharacteristicWrote -= GattCharacteristicWrote;
            client.GattCharacteristicSubscribed -= GattCharacteristicSubscribed;
        }

        private void CleanUpPeripheral(BlePeripheralInfo peripheral)
        {
            // Drops every stored callback for the peripheral, of all types.
            callbacks.Clear(peripheral);
        }

        private void ConnectInternal(WclBleGattThread gattClient)
        {
            var peripheral = gattClient.Peripheral;
            // Callbacks are read before Connect without removing them, so they can be invoked for
            // immediate results here while still remaining for GattConnected.
            var connectedCallbacks = callbacks.GetCallbacks<PeripheralConnectedCallback>(peripheral);
            var resultCode = gattClient.Connect();

            // This specific result code is reported to the connect callbacks as an immediate
            // success, without waiting for GattConnected.
            if (resultCode == 0x00050030)
            {
                connectedCallbacks.ForEach(c => c(this, peripheral, new BleResponse{IsSuccess = true}));
                return;
            }

            if (!WclBleErrors.IsSuccessCode(resultCode))
            {
                var error = new BleHwInterfaceError(resultCode,
                                                    "WclBleGattClientErrorDomain",
                                                    resultCode.Error2String());
                // On any other failure the GATT thread is stopped before the callbacks run, so a
                // retry from a callback finds no usable thread.
                gattClient.Stop();

                connectedCallbacks.ForEach(c => c(this, peripheral, new BleResponse{IsSuccess = false,Error = error}));
            }
        }

        private void GattCharacteristicChanged(WclBleGattThread gattClient, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Notifications are dropped once the peripheral no longer has a GATT thread, e.g.
            // after release.
            if(wclMainThread.GetGattThread(characteristic.Peripheral) == null) return;

            // Notifications share the read event with explicit reads, so listeners see both the
            // same way.
            SafeInvoke(characteristicReadEvent, this, characteristic, response);
        }

        private void GattCharacteristicRead(WclBleGattThread gattClient, BleCharacteristicInfo characteristic,
                                            BleResponse<byte[]> response)
        {
            // Per-request callbacks are removed as they run, so each read request is answered
            // once, then the general read event follows.
            callbacks.RemoveAndInvoke<CharacteristicReadCallback>(characteristic,
                        a => a(this, characteristic, response)
                        );
            SafeInvoke(characteristicReadEvent, this, characteristic, response);
        }

        private void GattCharacteristicsDiscovered(WclBleGattThread gattClient, BleServiceInfo service,
                                                   BleResponse<List<BleCharacteristicInfo>> response)
        {
            callbacks.RemoveAndInvoke<CharacteristicsDiscoveredCallback>(service,
                a => a(this, service, response));
        }

        private void GattCharacteristicSubscribed(WclBleGattThread gattClient, BleCharacteristicInfo characteristic,
                                                  BleResponse response)
        {
            callbacks.RemoveAndInvoke<CharacteristicNotificationEnabledCallback>(characteristic,
                        a => a(this, characteristic, response));
        }

        private void GattCharacteristicWrote(WclBleGattThread gattClient, BleCharacteristicInfo characteristic,
                                             BleResponse<BleCharacteristicWriteType> response)
        {
            callbacks.RemoveAndInvoke<CharacteristicWroteCallback>(characteristic, a => a(this, characteristic, response));
            SafeInvoke(characteristicWroteEvent, this, characteristic, response);
        }

        private void GattConnected(WclBleGattThread gattClient, BleResponse response)
        {
            var peripheral = gattClient.Peripheral;
            if (!response.IsSuccess)
            {
                // Callbacks are read before CleanUpPeripheral, which would otherwise clear them
                // and leave nobody to tell about the failed connection.
                var connectedCallbacks = callbacks.GetCallbacks<PeripheralConnectedCallback>(peripheral);
                CleanUpPeripheral(peripheral);
                gattClient.Stop();
                connectedCallbacks.ForEach(c => c(this, peripheral, response));
                return;
            }

            if (Info)
            {
                Log.Info($"Device connected {peripheral}");
            }

            // On success the connect callbacks are removed and invoked.
            callbacks.RemoveAndInvoke<PeripheralConnectedCallback>(peripheral, c => c(this, peripheral, response));
        }

        private void GattDisconnected(WclBleGattThread gattClient, BleResponse response)
        {
            var peripheral = gattClient.Peripheral;
            // Read before CleanUpPeripheral clears them; the event is raised before these
            // callbacks run.
            var disconnectedCallbacks = callbacks.GetCallbacks<PeripheralDisconnectedCallback>(peripheral);

            if (Info)
            {
                Log.Info($"Device disconnected {peripheral} - {response}");
            }

            CleanUpPeripheral(peripheral);
            SafeInvoke(peripheralDisconnectedEvent, this, peripheral, response);
            disconnectedCallbacks?.ForEach(c => c(this, peripheral, response));
        }

        private void GattServicesDiscovered(WclBleGattThread gattClient,
                                            BleResponse<List<BleServiceInfo>> response)
        {
            var peripheral = gattClient.Peripheral;

            callbacks.RemoveAndInvoke<ServicesDiscoveredCallback>(peripheral, a => a(this, peripheral, response));
        }

        private void GattThreadStopped(WclBleMainThread sender, WclBleGattThread gattThread)
        {
            // Clearing pending lets the next advertisement for this peripheral trigger the queued
            // scan-connect.
            if (pendingConnectionRequests.Contains(gattThread.Peripheral))
            {
                pendingConnectionRequests.Remove(gattThread.Peripheral);
            }
        }

        private bool IsKnownPeripheral(BlePeripheralInfo peripheral)
        {
            var currentTime = Clock.Now;
            // True when the address is cached and LastSeen lies within the default five-second
            // window.
            return pCache.ContainsKey(peripheral.Address) && pCache[peripheral.Address].IsValid(currentTime);
        }

        private void ManagerStatusChanged(WclBleMainThread sender, WclBleManagerStatus status)
        {
            // Logged whenever debug is enabled, without the BLE config flag that Debug also
            // requires.
            Log.Debug($"Manager state changed {status}");
            BleState = StateFromNativeState(status);
        }

        private WclBleGattThread SetUpGattClient(BlePeripheralInfo peripheral)
        {
            // Handlers are attached before Start so events from the new thread are not missed.
            var client = wclMainThread.CreateGattThread(peripheral);
            client.GattConnected += GattConnected;
            client.GattDisconnected += GattDisconnected;
            client.GattServicesDiscovered += GattServicesDiscovered;
            client.GattCharacteristicsDiscovered += GattCharacteristicsDiscovered;
            client.GattCharacteristicSubscribed += GattCharacteristicSubscribed;
            client.GattCharacteristicRead += GattCharacteristicRead;
            client.GattCharacteristicWrote += GattCharacteristicWrote;
            client.GattCharacteristicChanged += GattCharacteristicChanged;
            client.Start();
            return client;
        }

        private void StartScanConnect(BlePeripheralInfo peripheral)
        {
            // Marks the peripheral so WatcherScanInfoReceived connects it on its next
            // advertisement; starting the watcher again while running is left to the main thread.
            scanConnect.Add(peripheral);
            wclMainThread.StartWatcher();
        }

        private void StopWatcherIfNeeded()
        {
            // The watcher serves both discovery scans and scan-connects, so it stops only when
            // neither is active.
            if (peripheralDiscoveredCallback == null && scanConnect.Count == 0)
            {
                wclMainThread.StopWatcher();
            }
        }

        private void WatcherScanInfoReceived(WclBleMainThread sender, long address, string name, int rssi,
                                             WclBleAdvertisementType packetType, Guid? service)
        {
            // Addresses become 12 upper-case hex digits, zero-padded, e.g. 0xABC gives
            // "000000000ABC", matching the cache keys.
            var addrStr = address.ToString("X12");

            var peripheral = AddOrUpdatePeripheral(addrStr, name, packetType);

            // While an old session is closing, advertisements neither start a connect nor reach
            // discovery listeners.
            if (pendingConnectionRequests.Contains(peripheral))
            {
                // we're still waiting to session to be closed by OS. Ignore packets until that happens.
                return;
            }

            if (scanConnect.Contains(peripheral))
            {
                // Removed from the set before connecting so later advertisements do not open a
                // second GATT thread; any packet type triggers this, and the packet is not
                // reported to discovery.
                scanConnect.Remove(peripheral);
                StopWatcherIfNeeded();
                var gattClient = SetUpGattClient(peripheral);
                ConnectInternal(gattClient);
            }
            else if (peripheralDiscoveredCallback != null)
            {
                // At most one advertised service is forwarded; with none the list is null rather
                // than empty.
                var serviceList = service != null? new List<Guid>{service.Value}: null;

                var isConnectable = packetType == WclBleAdvertisementType.ConnectableUndirected || packetType == WclBleAdvertisementType.ConnectableDirected;

                var data = new BleAdvertisementInfo(peripheral, rssi, isConnectable, serviceList, null);
                SafeInvoke(peripheralDiscoveredCallback, this, data);
            }
        }

        /// <summary>
        /// Cache entry pairing the shared peripheral info with when it last advertised as
        /// connectable.
        /// </summary>
        private class PeripheralAdvertising
        {
            public static TimeSpan DefaultSampleValidTimeSpan { get; } = TimeSpan.FromSeconds(5);

            public TimeSpan LastSeen { get; set; }
            public WinBlePeripheralInfo PeripheralInfo { get; set; }

            public bool IsValid(TimeSpan currentTime)
            {
                return IsValid(currentTime, DefaultSampleValidTimeSpan);
            }

            public bool IsValid(TimeSpan currentTime, TimeSpan validTimeSpan)
            {
                // Strict comparison: seen at 10 s and checked at 15 s gives 5 s, which is not
                // under 5 s, so the entry is stale.
                return (currentTime - LastSeen) < validTimeSpan;
            }
        }

        /// <summary>
        /// Peripheral info whose name can be changed in place, so everyone holding the cached
        /// instance sees names learned from later packets.
        /// </summary>
        private class WinBlePeripheralInfo : BlePeripheralInfo
        {
            public WinBlePeripheralInfo(string address, string name) : base(address, name)
            {
            }

            public void SetName(string name)
            {
                Name = name;
            }
        }
    }

    /// <summary>
    /// Native wait and APC helpers from the plugin library, with the status values its wait call
    /// returns.
    /// </summary>
    internal class WclAlertableWait
    {
        public const uint WAIT_OBJECT_0 = 0;
        public const uint WAIT_IO_COMPLETION = 0xC0;
        public const uint WAIT_TIMEOUT = 258;
        public const uint WAIT_FAILED = 0xFFFFFFFF;
        /// <summary>
        /// INFINITE shares its value with WAIT_FAILED; one is passed in as a timeout, the other
        /// comes back as a result.
        /// </summary>
        public const uint INFINITE = 0xFFFFFFFF;

        public const string GuidTemplate = "0000XXXX-0000-1000-8000-00805F9B34FB";

        [DllImport("WclBlePluginCPP.dll", EntryPoint = "WCLWait", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U4)]
        // ReSharper disable once InconsistentNaming
        public static extern uint Wait([In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt, SizeParamIndex = 1)] IntPtr[] Handle,
                                       [In] [MarshalAs(UnmanagedType.U4)] uint Cnt,
                                       [In] [MarshalAs(UnmanagedType.U4)] uint Timeout);

        [DllImport("WclBlePluginCPP.dll", EntryPoint = "WCLFlushApc", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern uint FlushApc();

        [DllImport("WclBlePluginCPP.dll", EntryPoint = "WCLSetApcSync", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetApcSync();
    }
}
