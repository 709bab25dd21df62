/*
 * Drives one BLE peripheral's GATT session through a native client created on the worker thread
 * that the WclBleThread base class manages. Each public operation checks CanLoadWork and its own
 * preconditions and returns an error code at once if one fails; otherwise it queues a lambda that
 * calls the native client. Discovery, read, write and subscribe pass the native result to a
 * private On... handler, while connect and disconnect results come back through the native
 * client's callbacks. The handlers wrap results in a BleResponse and post the matching event to
 * the UI thread through Caliburn.Micro, and most of them skip posting while terminating. Services
 * must be discovered before their characteristics, and characteristics before they can be read,
 * written or subscribed, because each step fills the mapping that the next step looks up.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    /// <summary>
    /// Public calls return a status code straight away; the outcome of a queued operation is
    /// reported only through the events declared below.
    /// </summary>
    internal class WclBleGattThread : WclBleThread
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Domain attached to every BleHwInterfaceError this class builds, so consumers can tell
        /// these codes apart from errors from other sources.
        /// </summary>
        public const string WclBleGattClientErrorDomain = "WclBleGattClientErrorDomain";

        public delegate void GattCharacteristicChangedDelegate(WclBleGattThread gattClient, BleCharacteristicInfo characteristic, BleResponse<byte[]> response);

        public delegate void GattCharacteristicReadDelegate(WclBleGattThread gattClient, BleCharacteristicInfo characteristic, BleResponse<byte[]> response);

        public delegate void GattCharacteristicSubscribedDelegate(WclBleGattThread gattClient, BleCharacteristicInfo characteristic, BleResponse response);

        public delegate void GattCharacteristicWroteDelegate(WclBleGattThread gattClient, BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response);

        public delegate void GattCharacteristicsDiscoveredDelegate(WclBleGattThread gattClient, BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response);

        public delegate void WclBleGattThreadStoppedCallback(WclBleGattThread clientThread);

        /// <summary>
        /// Peripheral address parsed from hexadecimal text in the constructor and passed to the
        /// native client in SetUpWorkerThread.
        /// </summary>
        private readonly long address;

        /// <summary>
        /// Maps the characteristic objects handed to callers back to native characteristics;
        /// ProcessCharacteristics fills it. Every access holds the lock because the public methods
        /// look it up while discovery fills it inside queued actions.
        /// </summary>
        private readonly Dictionary<BleCharacteristicInfo, GattCharacteristic> charMapping = new Dictionary<BleCharacteristicInfo, GattCharacteristic>();

        /// <summary>
        /// Native client; it exists only between SetUpWorkerThread and CleanUpWorkerThread, and the
        /// public methods check CanLoadWork before reading it.
        /// </summary>
        private WclBleGattClient gatt;

        private WeakEvent<GattCharacteristicChangedDelegate> gattCharacteristicChanged;

        private WeakEvent<GattCharacteristicReadDelegate> gattCharacteristicRead;

        private WeakEvent<GattCharacteristicsDiscoveredDelegate> gattCharacteristicsDiscovered;
        private WeakEvent<GattCharacteristicSubscribedDelegate> gattCharacteristicsSubscribed;
        private WeakEvent<GattCharacteristicWroteDelegate> gattCharacteristicWrote;
        private WeakEvent<GattConnected> gattConnected;
        private WeakEvent<GattDisconnected> gattDisconnected;
        private WeakEvent<GattServicesDiscovered> gattServicesDiscovered;
        /// <summary>
        /// Radio handle given to the native client at set-up; it is reset to IntPtr.Zero in
        /// clean-up.
        /// </summary>
        private IntPtr rPtr;

        /// <summary>
        /// Maps service objects returned by ProcessServices to native services, so
        /// DiscoverCharacteristics can find the native service for a caller's service.
        /// </summary>
        private readonly Dictionary<BleServiceInfo, GattService> servicesMapping = new Dictionary<BleServiceInfo, GattService>();

        /// <summary>
        /// Native handles of successfully subscribed characteristics; OnCharacteristicChanged uses
        /// it to turn a notification handle back into the caller's characteristic and drops
        /// notifications for any other handle.
        /// </summary>
        private readonly Dictionary<ushort, BleCharacteristicInfo> subscribedCharHandles = new Dictionary<ushort, BleCharacteristicInfo>();
        /// <summary>
        /// Invoked from CleanUpWorkerThread so the owner can drop this thread; it is cleared
        /// afterwards.
        /// </summary>
        private WclBleGattThreadStoppedCallback threadStoppedCallback;

        internal WclBleGattThread(BlePeripheralInfo peripheral, IntPtr radio, WclBleGattThreadStoppedCallback stopCallback)
        {
            Peripheral = peripheral;
            // Address text is read as hex, so "A1B2C3D4E5F6" becomes 0xA1B2C3D4E5F6; text that is
            // not valid hex makes long.Parse throw, and the object is never built.
            address = long.Parse(peripheral.Address, System.Globalization.NumberStyles.HexNumber);
            rPtr = radio;
            threadStoppedCallback = stopCallback;
        }

        public event GattCharacteristicChangedDelegate GattCharacteristicChanged
        {
            add => gattCharacteristicChanged += value;
            remove => gattCharacteristicChanged -= value;
        }

        public event GattCharacteristicReadDelegate GattCharacteristicRead
        {
            add => gattCharacteristicRead += value;
            remove => gattCharacteristicRead -= value;
        }

        public event GattCharacteristicsDiscoveredDelegate GattCharacteristicsDiscovered
        {
            add => gattCharacteristicsDiscovered += value;
            remove => gattCharacteristicsDiscovered -= value;
        }

        public event GattCharacteristicSubscribedDelegate GattCharacteristicSubscribed
        {
            add => gattCharacteristicsSubscribed += value;
            remove => gattCharacteristicsSubscribed -= value;
        }

        public event GattCharacteristicWroteDelegate GattCharacteristicWrote
        {
            add => gattCharacteristicWrote += value;
            remove => gattCharacteristicWrote -= value;
        }

        public event GattConnected GattConnected
        {
            add => gattConnected += value;
            remove => gattConnected -= value;
        }

        public event GattDisconnected GattDisconnected
        {
            add => gattDisconnected += value;
            remove => gattDisconnected -= value;
        }

        public event GattServicesDiscovered GattServicesDiscovered
        {
            add => gattServicesDiscovered += value;
            remove => gattServicesDiscovered -= value;
        }

        public WclBleGattClientState GattState { get; private set; }

        public BlePeripheralInfo Peripheral { get; }

        /// <summary>
        /// Debug logging needs both the NLog debug level and the app's BLE interface debug switch.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleHwInterface;
        private static bool Info => Log.IsInfoEnabled;

        public int Connect()
        {
            // Every public operation starts with this guard, so nothing is queued while the base
            // class refuses work.
            if (!CanLoadWork)
            {
                return 0x00030001;
            }
            // A connect is queued only from the Disconnected state; any other state returns an
            // error code.
            if (gatt.State != WclBleGattClientState.Disconnected)
            {
                return 0x00050030;
            }
            // Pending actions are cleared before the connect is queued, so it does not wait behind
            // work left from an earlier session.
            ClearActionQueue();
            if (Debug)
            {
                Log.Debug(string.Format("Connect enqueued {0:X}", address));
            }
            EnqueueAction(() =>
            {
                if (Debug)
                {
                    Log.Debug(string.Format("Connect {0:X}", address));
                }
                gatt.Connect();
            });

            // Success only means the connect was queued; the outcome arrives through
            // GattConnected.
            return WclBleErrors.WCL_E_BLE_SUCCESS;
        }

        public int Disconnect()
        {
            if (!CanLoadWork)
            {
                return 0x00030001;
            }
            if (gatt.State != WclBleGattClientState.Connected)
            {
                return 0x00050031;
            }
            // Clearing the queue lets the disconnect run ahead of any reads, writes or discoveries
            // still waiting.
            ClearActionQueue();
            if (Debug)
            {
                // Frame 1 is the caller of Disconnect, so the log shows which type and method
                // asked for the disconnect; the frame is built only when debug logging is on.
                System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1);
                Log.Debug(string.Format("Disconnect enqueued {0:X} by {1}.{2}", address, sf.GetMethod().DeclaringType, sf.GetMethod().Name));
            }
            EnqueueAction(() =>
            {
                if (Debug)
                {
                    Log.Debug(string.Format("Disconnect {0:X}", address));
                }
                gatt.Disconnect();
            });
            return WclBleErrors.WCL_E_BLE_SUCCESS;
        }

        public int DiscoverCharacteristics(BleServiceInfo service)
        {
            if (!CanLoadWork)
            {
                return 0x00030001;
            }
            // Only services that an earlier DiscoverServices on this instance returned have an
            // entry; any other service object gets an error code.
            if (!servicesMapping.ContainsKey(service))
            {
                return 0x00050036;
            }

            // The native service is captured now, so the queued action uses the object that was
            // mapped when the call was made.
            GattService winServ = servicesMapping[service];
            if (Debug)
            {
                Log.Debug(string.Format("Discover chars enqueued {0:X} / {1}", address, winServ.Uuid));
            }
            EnqueueAction(() =>
            {
                if (Debug)
                {
                    Log.Debug(string.Format("Discover chars {0:X} / {1}", address, winServ.Uuid));
                }
                // Discovery runs inside the queued action, and its result, success or not, goes
                // straight to OnCharacteristicsDiscovered.
                int err = gatt.DiscoverCharacteristics(winServ, out GattCharacteristics c);
                OnCharacteristicsDiscovered(service, err, c);
            });

            return WclBleErrors.WCL_E_BLE_SUCCESS;
        }

        public int DiscoverServices()
        {
            if (!CanLoadWork)
            {
                return 0x00030001;
            }
            if (Debug)
            {
                Log.Debug(string.Format("Discover services enqueued {0:X}", address));
            }
            // There is no connection-state check here; the native call's error code is passed
            // through to GattServicesDiscovered.
            EnqueueAction(() =>
            {
                if (Debug)
                {
                    Log.Debug(string.Format("Discover services {0:X}", address));
                }
                int err = gatt.DiscoverServices(out GattServices s);
                OnServicesDiscovered(err, s);
            });
            return WclBleErrors.WCL_E_BLE_SUCCESS;
        }

        public int ReadCharacteristicValue(BleCharacteristicInfo characteristic)
        {
            if (!CanLoadWork)
            {
                return 0x00030001;
            }
            // The characteristic must come from a characteristics discovery on this instance;
            // otherwise the same code as the CanLoadWork guard is returned.
            if (!TryGetWinCharacteristic(characteristic, out GattCharacteristic winCh))
            {
                return 0x00030001;
            }

            if (Debug)
            {
                Log.Debug(string.Format("Read char enqueued {0:X} / {1}", address, winCh.Uuid));
            }
            EnqueueAction(() =>
            {
                if (Debug)
                {
                    Log.Debug(string.Format("Read char {0:X} / {1}", address, winCh.Uuid));
                }
                int err = gatt.ReadCharacteristicValue(winCh, out byte[] data);
                OnCharacteristicRead(characteristic, err, data);
            });
            return WclBleErrors.WCL_E_BLE_SUCCESS;
        }

        public int SubscribeCharacteristic(BleCharacteristicInfo characteristic)
        {
            if (!CanLoadWork)
            {
                return 0x00030001;
            }
            if (!TryGetWinCharacteristic(characteristic, out GattCharacteristic winCh))
            {
                return 0x00030001;
            }

            if (Debug)
            {
                Log.Debug(string.Format("Subscribe char enqueued {0:X} / {1}", address, winCh.Uuid));
            }
            EnqueueAction(() =>
            {
                if (Debug)
                {
                    Log.Debug(string.Format("Subscribe char {0:X} / {1}", address, winCh.Uuid));
                }
                // On success, OnCharacteristicsSubscribed records the native handle, which lets
                // later change notifications for this characteristic be forwarded.
                int err = gatt.SubscribeCharacteristic(winCh);
                OnCharacteristicsSubscribed(characteristic, winCh, err);
            });

            return WclBleErrors.WCL_E_BLE_SUCCESS;
        }

        public int WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data)
        {
            if (!CanLoadWork)
            {
                return 0x00030001;
            }
            if (!TryGetWinCharacteristic(characteristic, out GattCharacteristic winCh))
            {
                return 0x00030001;
            }
            if (Debug)
            {
                Log.Debug(string.Format("Write char enqueued {0:X} / {1} / {2}", address, winCh.Uuid, data.ToHexString()));
            }
            EnqueueAction(() =>
            {
                if (Debug)
                {
                    Log.Debug(string.Format("Write char {0:X} / {1} / {2}", address, winCh.Uuid, data.ToHexString()));
                }
                // The result is reported by OnCharactersisticsWrote, which always labels it a
                // write with response.
                int err = gatt.WriteCharacteristic(winCh, data);
                OnCharactersisticsWrote(characteristic, err);
            });
            return WclBleErrors.WCL_E_BLE_SUCCESS;
        }

        /// <summary>
        /// Takes the same lock that ProcessCharacteristics holds when it adds entries.
        /// </summary>
        private bool TryGetWinCharacteristic(BleCharacteristicInfo characteristic, out GattCharacteristic winCh)
        {
            lock (charMapping)
            {
                return charMapping.TryGetValue(characteristic, out winCh);
            }
        }

        /// <summary>
        /// Order matters: disconnect first, then let pending APC messages be processed, and only
        /// then dispose the native client and drop the reference.
        /// </summary>
        protected override void CleanUpWorkerThread()
        {
            gatt.Disconnect();
            ProcessPendingAPCMessages();
            gatt.Dispose();
            gatt = null;
            // The owner hears of the stop before the handlers are removed; WclBleMainThread then
            // removes this thread from its table and may raise GattThreadStopped.
            threadStoppedCallback?.Invoke(this);

            // All eight handler lists are emptied, so no later call reaches the current
            // subscribers.
            gattConnected?.RemoveAllHandlers();
            gattDisconnected?.RemoveAllHandlers();
            gattServicesDiscovered?.RemoveAllHandlers();
            gattCharacteristicsDiscovered?.RemoveAllHandlers();
            gattCharacteristicsSubscribed?.RemoveAllHandlers();
            gattCharacteristicWrote?.RemoveAllHandlers();
            gattCharacteristicChanged?.RemoveAllHandlers();
            gattCharacteristicRead?.RemoveAllHandlers();
            threadStoppedCallback = null;
            rPtr = IntPtr.Zero;
            if (Info)
            {
                Log.Info(string.Format("GATT worker thread clean up for {0}", Peripheral));
            }
        }

        /// <summary>
        /// Builds the native client for this peripheral and radio and wires its connect, disconnect
        /// and notification callbacks; read, write and discovery results instead come back as
        /// return values inside the queued actions.
        /// </summary>
        protected override void SetUpWorkerThread()
        {
            gatt = new WclBleGattClient(address, rPtr)
            {
                Connected = OnConnected,
                Disconnected = OnDisconnected,
                CharacteristicChanged = OnCharacteristicChanged
            };
            if (Info)
            {
                Log.Info(string.Format("GATT worker thread set up for {0}", Peripheral));
            }
        }

        private void OnCharacteristicChanged(WclBleGattClient connection, ushort handle, byte[] value)
        {
            // Notifications for handles not subscribed through this instance are ignored.
            if (subscribedCharHandles.ContainsKey(handle))
            {
                BleCharacteristicInfo characteristic = subscribedCharHandles[handle];
                BleResponse<byte[]> response = new BleResponse<byte[]>()
                {
                    IsSuccess = true,
                    Data = value
                };
                // Nothing is posted while the thread is terminating.
                if (!IsTerminating)
                {
                    // Events are raised on the UI thread, so subscribers run there and not on the
                    // thread that received the native callback.
                    Caliburn.Micro.Execute.OnUIThreadAsync(() =>
                    {
                        gattCharacteristicChanged?.Call(this, characteristic, response);
                    });
                }
            }
        }

        /// <summary>
        /// Builds a read response that carries the data on success and otherwise an error with the
        /// native code.
        /// </summary>
        private void OnCharacteristicRead(BleCharacteristicInfo characteristic, int result, byte[] data)
        {
            BleResponse<byte[]> response = new BleResponse<byte[]>
            {
                IsSuccess = WclBleErrors.IsSuccessCode(result)
            };
            if (response.IsSuccess)
            {
                response.Data = data;
            }
            else
            {
                response.Error = new BleHwInterfaceError(result, WclBleGattClientErrorDomain, "Error when reading value");
            }
            if (!IsTerminating)
            {
                Caliburn.Micro.Execute.OnUIThreadAsync(() =>
                {
                    gattCharacteristicRead?.Call(this, characteristic, response);
                });
            }
        }

        private void OnCharacteristicsDiscovered(BleServiceInfo service, int result, GattCharacteristics characteristics)
        {
            BleResponse<List<BleCharacteristicInfo>> response = new BleResponse<List<BleCharacteristicInfo>>
            {
                IsSuccess = WclBleErrors.IsSuccessCode(result)
            };
            if (response.IsSuccess)
            {
                // On success each characteristic is also registered in charMapping, which is what
                // makes it usable for read, write and subscribe.
                response.Data = ProcessCharacteristics(service, characteristics);
            }
            else
            {
                response.Error = new BleHwInterfaceError(result, WclBleGattClientErrorDomain, "Error when reading BLE services");
            }
            if (!IsTerminating)
            {
                Caliburn.Micro.Execute.OnUIThreadAsync(() =>
                {
                    gattCharacteristicsDiscovered?.Call(this, service, response);
                });
            }
        }

        private void OnCharacteristicsSubscribed(BleCharacteristicInfo characteristic, GattCharacteristic nCharacteristic, int result)
        {
            BleResponse response = new BleResponse
            {
                IsSuccess = WclBleErrors.IsSuccessCode(result)
            };
            if (response.IsSuccess)
            {
                // Indexer assignment, so subscribing the same handle again replaces the stored
                // characteristic instead of throwing.
                subscribedCharHandles[nCharacteristic.Handle] = characteristic;
            }
            else
            {
                response.Error = new BleHwInterfaceError(result, WclBleGattClientErrorDomain, "Error when subscribing Characteristics");
            }

            if (!IsTerminating)
            {
                Caliburn.Micro.Execute.OnUIThreadAsync(() =>
                {
                    gattCharacteristicsSubscribed?.Call(this, characteristic, response);
                });
            }
        }

        private void OnCharactersisticsWrote(BleCharacteristicInfo characteristic, int result)
        {
            // Data is set to WriteWithResponse whether or not the write succeeded.
            BleResponse<BleCharacteristicWriteType> response = new BleResponse<BleCharacteristicWriteType>
            {
                IsSuccess = WclBleErrors.IsSuccessCode(result),
                Data = BleCharacteristicWriteType.WriteWithResponse
            };
            if (!response.IsSuccess)
            {
                response.Error = new BleHwInterfaceError(result, WclBleGattClientErrorDomain, "Error when reading value");
            }
            if (!IsTerminating)
            {
                Caliburn.Micro.Execute.OnUIThreadAsync(() =>
                {
                    gattCharacteristicWrote?.Call(this, characteristic, response);
                });
            }
        }

        private void OnConnected(WclBleGattClient sender, int error)
        {
            // A connect callback during termination is dropped before any response is built or
            // logged.
            if (IsTerminating)
            {
                return;
            }
            BleResponse response = new BleResponse
            {
                IsSuccess = WclBleErrors.IsSuccessCode(error)
            };
            if (!response.IsSuccess)
            {
                // The code is shown in hex, so error 31 gives "Error code 1F".
                response.Error = new BleHwInterfaceError(error, WclBleGattClientErrorDomain, string.Format("Failed to connect GATT. Error code {0:X}", error));
            }
            if (Info)
            {
                Log.Info(string.Format("GATT connection connected - {0} , reason - {1}", Peripheral, error));
            }

            Caliburn.Micro.Execute.OnUIThreadAsync(() =>
            {
                gattConnected?.Call(this, response);
            });
        }

        private void OnDisconnected(WclBleGattClient sender, int reason)
        {
            // A disconnect is reported with IsSuccess true, and the reason code is carried in
            // Error, where subscribers can read it; this handler has no IsTerminating check.
            BleResponse response = new BleResponse
            {
                IsSuccess = true,
                Error = new BleHwInterfaceError(reason, WclBleGattClientErrorDomain, string.Format("GATT disconnect reason Ox{0:X}", reason))
            };
            if (Info)
            {
                Log.Info(string.Format("GATT disconnected: {0}, reason: {1}", Peripheral, reason.Error2String()));
            }

            Caliburn.Micro.Execute.OnUIThreadAsync(() =>
            {
                gattDisconnected?.Call(this, response);
            });
        }

        private void OnServicesDiscovered(int result, GattServices services)
        {
            BleResponse<List<BleServiceInfo>> response = new BleResponse<List<BleServiceInfo>>
            {
                IsSuccess = WclBleErrors.IsSuccessCode(result)
            };
            if (response.IsSuccess)
            {
                // On success, servicesMapping is filled through ProcessServices, and
                // DiscoverCharacteristics depends on it.
                response.Data = ProcessServices(services);
            }
            else
            {
                response.Error = new BleHwInterfaceError(result, WclBleGattClientErrorDomain, "Error when reading BLE services");
            }
            if (!IsTerminating)
            {
                Caliburn.Micro.Execute.OnUIThreadAsync(() =>
                {
                    gattServicesDiscovered?.Call(this, response);
                });
            }
        }

        private List<BleCharacteristicInfo> ProcessCharacteristics(BleServiceInfo service, GattCharacteristics characteristics)
        {
            // Count is cast for the list capacity; each native characteristic becomes a
            // WinBleCharacteristicInfo with a normalized UUID.
            List<BleCharacteristicInfo> chars = new List<BleCharacteristicInfo>((int)characteristics.Count);
            for (int i = 0; i < characteristics.Count; i++)
            {
                GattCharacteristic winCh = characteristics.Chars[i];
                WinBleCharacteristicInfo assrosiacedChar = new WinBleCharacteristicInfo(service, winCh.Uuid.WclGuidToNormalizedGuid());
                lock (charMapping)
                {
                    // An equal key already present is replaced, so rediscovery points it at the
                    // newest native characteristic.
                    charMapping[assrosiacedChar] = winCh;
                }
                chars.Add(assrosiacedChar);
            }
            return chars;
        }

        private List<BleServiceInfo> ProcessServices(GattServices services)
        {
            List<BleServiceInfo> ss = new List<BleServiceInfo>((int)services.Count);
            for (int i = 0; i < services.Count; i++)
            {
                GattService winServ = services.Services[i];
                WinBleServiceInfo assrosiacedSer = new WinBleServiceInfo(Peripheral, winServ.Uuid.WclGuidToNormalizedGuid());
                // Same replace-on-equal rule as for characteristics, so rediscovering a service
                // refreshes its native object.
                servicesMapping[assrosiacedSer] = winServ;
                ss.Add(assrosiacedSer);
            }
            return ss;
        }

        /// <summary>
        /// Characteristic type created by discovery; its properties are always set to None.
        /// </summary>
        private class WinBleCharacteristicInfo : BleCharacteristicInfo
        {
            public WinBleCharacteristicInfo(BleServiceInfo service, Guid id) : base(id, service, BleCharacteristicProperties.None)
            {
            }
        }

        /// <summary>
        /// Service type created by discovery and tied to this thread's Peripheral.
        /// </summary>
        private class WinBleServiceInfo : BleServiceInfo
        {
            public WinBleServiceInfo(BlePeripheralInfo peripheral, Guid id) : base(id, peripheral)
            {
            }
        }
    }
}
