/*
 * Defines the common shell of a BLE hardware interface. Each public operation first rejects calls
 * on a disposed instance and then hands off to an abstract Do* method that a platform subclass
 * implements. Asynchronous results and state changes reach listeners through WeakEvent fields that
 * subclasses raise via the static SafeInvoke helpers, which route any handler failure to this
 * class's logger. BleState is the only state the base class manages itself, and it raises the
 * state-changed event only on an actual transition. Dispose tears everything down in a fixed
 * order, after which every operation throws.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;
using NLog;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public abstract class BaseBleHwInterface : IBleHwInterface
    {
        #region Event

        /// <summary>
        /// Each public event forwards add and remove to the matching protected WeakEvent field, so
        /// subclasses can raise it directly through SafeInvoke while outside code can only
        /// subscribe or unsubscribe.
        /// </summary>
        public event BluetoothStateChangedCallback BluetoothStateChangedEvent
        {
            add => bluetoothStateChanged += value;
            remove => bluetoothStateChanged -= value;
        }

        protected WeakEvent<BluetoothStateChangedCallback> bluetoothStateChanged;

        public event HwInterfaceErrorCallback HwInterfaceErrorEvent
        {
            add => hwInterfaceError += value;
            remove => hwInterfaceError -= value;
        }

        protected WeakEvent<HwInterfaceErrorCallback> hwInterfaceError;

        public event PeripheralDisconnectedCallback PeripheralDisconnectedEvent
        {
            add => peripheralDisconnectedEvent += value;
            remove => peripheralDisconnectedEvent -= value;
        }

        protected WeakEvent<PeripheralDisconnectedCallback> peripheralDisconnectedEvent;

        public event CharacteristicReadCallback CharacteristicReadEvent
        {
            add => characteristicReadEvent += value;
            remove => characteristicReadEvent -= value;
        }

        protected WeakEvent<CharacteristicReadCallback> characteristicReadEvent;

        public event CharacteristicWroteCallback CharacteristicWroteEvent
        {
            add => characteristicWroteEvent += value;
            remove => characteristicWroteEvent -= value;
        }

        protected WeakEvent<CharacteristicWroteCallback> characteristicWroteEvent;

        #endregion

        /// <summary>
        /// Every public operation follows this shape: CheckDisposed throws ObjectDisposedException
        /// after Dispose, so a Do* implementation is never entered on a torn-down interface.
        /// </summary>
        public void ScanForPeripheralsWithServices(List<Guid> serviceUuid, PeripheralDiscoveredCallback callback)
        {
            CheckDisposed();
            DoScanForPeripheralsWithServices(serviceUuid, callback);
        }

        protected abstract void DoScanForPeripheralsWithServices(List<Guid> serviceUuid, PeripheralDiscoveredCallback callback);

        public void StopScan()
        {
            CheckDisposed();
            DoStopScan();
        }

        protected abstract void DoStopScan();

        public BlePeripheralInfo GetPeripheral(string address)
        {
            CheckDisposed();
            return DoGetPeripheral(address);
        }

        protected abstract BlePeripheralInfo DoGetPeripheral(string address);

        public void ConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback)
        {
            CheckDisposed();
            DoConnectPeripheral(peripheral, callback);
        }

        protected abstract void DoConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback);

        public void ReleasePeripheral(BlePeripheralInfo peripheral)
        {
            CheckDisposed();
            DoReleasePeripheral(peripheral);
        }

        protected abstract void DoReleasePeripheral(BlePeripheralInfo peripheral);

        public void DisconnectPeripheral(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback)
        {
            CheckDisposed();
            DoDisconnectPeripheral(peripheral, callback);
        }

        protected abstract void DoDisconnectPeripheral(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback);

        public void DiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback)
        {
            CheckDisposed();
            DoDiscoverServices(peripheral, callback);
        }

        protected abstract void DoDiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback);

        public void DiscoverCharacteristic(BleServiceInfo service, CharacteristicsDiscoveredCallback callback)
        {
            CheckDisposed();
            DoDiscoverCharacteristic(service, callback);
        }

        protected abstract void DoDiscoverCharacteristic(BleServiceInfo service, CharacteristicsDiscoveredCallback callback);

        public void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback)
        {
            CheckDisposed();
            DoReadCharacteristic(characteristic, callback);
        }

        protected abstract void DoReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback);

        /// <summary>
        /// The bool comes straight from the subclass; this layer adds nothing to it beyond the
        /// disposed check.
        /// </summary>
        public bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback)
        {
            CheckDisposed();
            return DoWriteCharacteristic(characteristic, data, writeType, callback);
        }

        protected abstract bool DoWriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback);

        public void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicNotificationEnabledCallback callback)
        {
            CheckDisposed();
            DoSubscribeCharacteristic(characteristic, callback);
        }

        protected abstract void DoSubscribeCharacteristic(BleCharacteristicInfo characteristicInfo, CharacteristicNotificationEnabledCallback callback);

        /// <summary>
        /// Anyone can read it, but only subclasses can set it, which they do to report platform
        /// state changes.
        /// </summary>
        public BleState BleState
        {
            get => nativeState;
            protected set
            {
                // Setting the state after Dispose throws, which is why Dispose assigns Unknown
                // before it sets IsDisposed.
                CheckDisposed();
                // Repeated reports of the same value are dropped, so listeners see only
                // transitions: assigning the current state again raises nothing.
                if (nativeState == value)
                { return; }
                nativeState = value;
                if (Debug)
                { Log.Debug($"BLE state changed: {value}"); }
                // The event is raised after the field is updated, so a handler that reads BleState
                // already sees the new value.
                SafeInvoke(bluetoothStateChanged, this, nativeState);
            }
        }

        /// <summary>
        /// Debug output needs both the logger's debug level and the app's BLE hardware-interface
        /// switch, and both are re-read on every access.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleHwInterface;

        /// <summary>
        /// Backing value for BleState, which holds the enum's default until a subclass assigns it.
        /// </summary>
        private BleState nativeState;

        /// <summary>
        /// Created once and never replaced, so subclasses can rely on it being present; Dispose
        /// empties it.
        /// </summary>
        protected readonly BleCallbackCollection callbacks = new BleCallbackCollection();

        /// <summary>
        /// The scan-result callback kept for subclasses; Dispose nulls it so nothing can be
        /// reported through this field afterward.
        /// </summary>
        protected PeripheralDiscoveredCallback peripheralDiscoveredCallback;

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// A second call returns at once, so Dispose can be called more than once.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            { return; }
            // This runs first, while IsDisposed is still false, so the setter's CheckDisposed
            // passes and subscribers are still attached to receive the final Unknown notification.
            BleState = BleState.Unknown;

            // Only after that last notification are the handlers of every event removed, so the
            // interface keeps no references to subscribers.
            bluetoothStateChanged?.RemoveAllHandlers();
            hwInterfaceError?.RemoveAllHandlers();
            peripheralDisconnectedEvent?.RemoveAllHandlers();
            characteristicReadEvent?.RemoveAllHandlers();
            characteristicWroteEvent?.RemoveAllHandlers();
            peripheralDiscoveredCallback = null;
            callbacks?.ClearAll();

            // Subclass cleanup runs after the shared state is cleared and before the disposed flag
            // is set.
            DoDispose();
            // The flag is set last, so neither the BleState assignment above nor any base call
            // made inside DoDispose is blocked by CheckDisposed.
            IsDisposed = true;
        }

        protected abstract void DoDispose();

        protected BaseBleHwInterface()
        {
        }

        /// <summary>
        /// The message uses the runtime type name, so it names the concrete subclass, not this base
        /// class.
        /// </summary>
        private void CheckDisposed()
        {
            if (IsDisposed)
            { throw new ObjectDisposedException(GetType().Name); }
        }

        #region logging

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Each overload packs its arguments into an object array in the callback's parameter order
        /// and passes it, with this class's logger, to ExceptionUtils.SafeInvoke to call the
        /// handlers.
        /// </summary>
        protected static void SafeInvoke(WeakEvent<BluetoothStateChangedCallback> callback, IBleHwInterface hwInterface, BleState bleState)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] {hwInterface, bleState}, Log);
        }

        protected static void SafeInvoke(WeakEvent<HwInterfaceErrorCallback> callback, IBleHwInterface hwInterface, BleHwInterfaceError error)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] {hwInterface, error}, Log);
        }

        protected static void SafeInvoke(WeakEvent<PeripheralDisconnectedCallback> callback, IBleHwInterface hwInterface, BlePeripheralInfo peripheral, BleResponse response)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] {hwInterface, peripheral, response}, Log);
        }

        protected static void SafeInvoke(WeakEvent<CharacteristicReadCallback> callback, IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] {hwInterface, characteristic, response}, Log);
        }

        protected static void SafeInvoke(WeakEvent<CharacteristicWroteCallback> callback, IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] {hwInterface, characteristic, response}, Log);
        }

        protected static void SafeInvoke(PeripheralDiscoveredCallback callback, IBleHwInterface hwInterface, BleAdvertisementInfo advInfo)
        {
            // Casting to Delegate makes the call bind to the ExceptionUtils overload for plain
            // delegates instead of the WeakEvent ones.
            ExceptionUtils.SafeInvoke((Delegate)callback, new object[] {hwInterface, advInfo}, Log);
        }

        #endregion
    }
}
