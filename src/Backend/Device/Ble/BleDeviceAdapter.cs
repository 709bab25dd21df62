/*
 * Bridges the platform BLE hardware interface to the generic device adapter. The constructor picks
 * up the hardware interface and maps its radio state onto the adapter state, and the state-changed
 * event keeps it current. A scan asks the interface for peripherals that advertise any of the
 * wanted services. Each advertisement updates a scan cache, which becomes the discovered-device
 * list and a published message. The same cache supplies signal strength and is refreshed by
 * device-info messages and by created devices. CreateDevice keeps one BleDevice per address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.HwInterface.Win;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// Bluetooth Low Energy adapter: follows the radio state, scans for peripherals offering the
    /// services the app uses, and creates a <see cref="BleDevice"/> per peripheral.
    /// </summary>
    public class BleDeviceAdapter : DeviceAdapter, IHandle<DeviceInfoChangedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger(typeof(BleDeviceAdapter));

        /// <summary>
        /// Both the logger's debug level and the DebugBleAdapter setting must be on; callers test
        /// this before building a message, so the interpolated string is never built otherwise.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        /// <summary>
        /// Every service that can give a bike ride power, speed, cadence, heart rate or resistance.
        /// </summary>
        private static readonly List<Guid> ScanServices = ScanPriorities.BikeControllableService
            .Concat(ScanPriorities.BikePowerServices)
            .Concat(ScanPriorities.BikeSpeedServices)
            .Concat(ScanPriorities.BikeCadenceServices)
            .Concat(ScanPriorities.HearRateServices)
            .Distinct()
            .ToList();

        private readonly IBleHwInterface hwInterface;
        /// <summary>
        /// Fed by advertisements, device-info messages and newly created devices, all keyed by
        /// address. It is the only source for discovered-device info and for SignalStrength.
        /// </summary>
        private readonly ScanDevicesCache scanDevicesCache = new ScanDevicesCache();

        public BleDeviceAdapter(IDeviceEnvironment settings) : base(settings, null)
        {
            hwInterface = BleWinHwInterface.GetInterface();
            // With no hardware interface the adapter stays Unavailable and never subscribes to
            // state changes. Scans then return false and CreateDevice returns null.
            if (hwInterface == null)
            {
                State = DeviceAdapterState.Unavailable;
                return;
            }

            // The current radio state is read once here; every later change arrives through
            // BluetoothStateChanged.
            State = StateFromBleState(hwInterface.BleState);
            hwInterface.BluetoothStateChangedEvent += BluetoothStateChanged;
        }

        protected override ConnectionInterface Interface => ConnectionInterface.BLE;

        void IHandle<DeviceInfoChangedMessage>.Handle(DeviceInfoChangedMessage message)
        {
            // Info for devices on other interfaces is ignored, so the cache holds only BLE
            // entries.
            if (message.DeviceInfo.Interface == Interface)
            {
                scanDevicesCache.Update(message.DeviceInfo);
            }
        }

        protected override bool StartScanInternal()
        {
            if (hwInterface == null)
            {
                return false;
            }

            // Each matching advertisement is delivered to PeripheralDiscovered for as long as the
            // scan runs.
            hwInterface.ScanForPeripheralsWithServices(ScanServices, PeripheralDiscovered);
            return true;
        }

        protected override void StopScanInternal()
        {
            hwInterface?.StopScan();
        }

        /// <summary>
        /// Null for devices of other interfaces; a device that exists already is returned again.
        /// </summary>
        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();

            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }

            if (hwInterface == null || deviceInfo.Interface != Interface)
            {
                return null;
            }

            // A second call for the same address returns the instance already stored instead of
            // building a new BleDevice.
            if (IsDeviceCreated(deviceInfo))
            {
                return DevicesInternal[deviceInfo.Address];
            }

            var device = new BleDevice(deviceInfo, EnvironmentSettings, hwInterface, messenger);
            scanDevicesCache.Update(deviceInfo);
            // A new dictionary is built with the added entry and then assigned, rather than adding
            // to the current one. Code that still holds the previous instance never sees it change
            // under it.
            DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal) { { device.Address, device } };

            if (Debug)
            {
                Log.Debug($"Device {deviceInfo.DebugString()} created!");
            }

            return device;
        }

        public override SignalStrength SignalStrength(string deviceAddress)
        {
            // Null when the address has never been seen in an advertisement or a device-info
            // update.
            return scanDevicesCache.Get(deviceAddress)?.SignalStrength;
        }

        protected override void DoDisposeManaged()
        {
            Reset();
            if (hwInterface != null)
            {
                // Unsubscribing here stops the hardware interface from calling into the adapter
                // after it is disposed.
                hwInterface.BluetoothStateChangedEvent -= BluetoothStateChanged;
            }

            base.DoDisposeManaged();
        }

        private void PeripheralDiscovered(IBleHwInterface source, BleAdvertisementInfo advInfo)
        {
            var address = advInfo.Peripheral.Address;
            scanDevicesCache.Update(advInfo);
            // The cache may not yet have enough to build info for this address; such a peripheral
            // is neither listed nor announced.
            var info = scanDevicesCache.GetInfo(address);
            if (info == null)
            {
                return;
            }

            // The entry is recorded or overwritten on every advertisement, even a nameless one. A
            // name that arrives later then triggers the message.
            DiscoveredDevicesInternal[address] = info;
            // A peripheral is announced only once it has a name to show.
            if (!string.IsNullOrEmpty(info.Name))
            {
                PublishDiscoveredDeviceMessage(info);
            }
        }

        private void BluetoothStateChanged(IBleHwInterface source, BleState state)
        {
            State = StateFromBleState(state);
        }

        /// <summary>
        /// Off maps to NotReady because the radio exists but is switched off. Unavailable means
        /// there is no usable radio at all, and any state not listed gives Unknown.
        /// </summary>
        private static DeviceAdapterState StateFromBleState(BleState state)
        {
            switch (state)
            {
                case BleState.On:
                    return DeviceAdapterState.On;
                case BleState.Off:
                    return DeviceAdapterState.NotReady;
                case BleState.Unavailable:
                    return DeviceAdapterState.Unavailable;
                default:
                    return DeviceAdapterState.Unknown;
            }
        }
    }
}
