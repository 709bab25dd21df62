/*
 * Exposes ANT hardware as a device adapter. It takes the platform hardware interface and mirrors
 * the interface's state into State. Scans feed discovered channels into a cache and into the
 * discovered-device list. It also creates and releases AntDevice instances that share the same
 * interface. Without a hardware interface the adapter is Unavailable, scans return false,
 * CreateDevice returns null and ReleaseDevice returns false. Info changes for ANT devices that
 * arrive through the message handler are merged into the scan cache.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.Scan;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Logging;

namespace Sydenor.Backend.Device.Ant
{
    public class AntDeviceAdapter : DeviceAdapter,
        IHandle<DeviceInfoChangedMessage>
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private IAntHwInterface hwInterface;
        private static bool Debug => Log.IsDebugEnabled
                                     && (Backend.Settings.AppConfig.DebugDeviceAdapter ||
                                         Backend.Settings.AppConfig.DebugAntAdapter);

        private readonly ScanDevicesCache scanDevicesCache = new ScanDevicesCache();


        public AntDeviceAdapter(IDeviceEnvironment settings) : base(settings, null)
        {

            hwInterface = AntDeviceAdapterFactory.CreatePlatformHwInterface();


            // With no interface there is nothing to subscribe to, so the adapter stays
            // Unavailable.
            if (hwInterface == null)
            {
                State = DeviceAdapterState.Unavailable;
                return;
            }

            // Reads the initial state before subscribing; later changes arrive through
            // HwInterfaceOnAntStateChangedEvent.
            State = StateFromNativeState(hwInterface.AntState);

            hwInterface.AntStateChangedEvent += HwInterfaceOnAntStateChangedEvent;
        }

        protected override ConnectionInterface Interface => ConnectionInterface.ANT;

        protected override bool StartScanInternal()
        {
            if (hwInterface == null)
            {
                return false;
            }

            return hwInterface.StartScan(ChannelDiscoveredCallback);
        }

        void IHandle<DeviceInfoChangedMessage>.Handle(DeviceInfoChangedMessage message)
        {
            var info = message.DeviceInfo;
            // Messages about devices on other interfaces are ignored.
            if (info.Interface != Interface)
            {
                return;
            }

            scanDevicesCache.Update(info);
        }

        private void ChannelDiscoveredCallback(IAntHwInterface source, AntChannelInfo advInfo)
        {
            if (Debug)
            {
                Log.Debug($"Device discovered: {advInfo}");
            }

            // The cache merges the advertisement with what it already knows, and the merged info
            // is stored under the channel id string. It is published only when it has a name, but
            // the entry is stored either way.
            var id = advInfo.ChannelId.ToString();
            scanDevicesCache.Update(advInfo);
            var info = scanDevicesCache.GetInfo(id);
            DiscoveredDevicesInternal[id] = info;
            TryPublishDiscoveredDeviceMessage(info);
        }

        private void TryPublishDiscoveredDeviceMessage(DeviceInfo info)
        {
            if (!string.IsNullOrEmpty(info.Name))
            {
                PublishDiscoveredDeviceMessage(info);
            }
        }

        protected override void StopScanInternal()
        {
            hwInterface?.StopScan();
        }

        /// <summary>
        /// Throws on null info and returns null without hardware or for another interface. If a
        /// device for this info already exists, that device is returned instead of a second one.
        /// </summary>
        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();

            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }

            if (hwInterface == null)
            {
                return null;
            }

            if (deviceInfo.Interface != Interface)
            {
                return null;
            }

            if (IsDeviceCreated(deviceInfo))
            {
                if (Debug)
                {
                    Log.Debug($"Device {deviceInfo.DebugString()} already exists!");
                }

                return DevicesInternal[deviceInfo.Address];
            }

            var device = AntDeviceFactory.CreateDevice(deviceInfo, EnvironmentSettings, hwInterface, messenger);

            scanDevicesCache.Update(deviceInfo);
            // Builds a new dictionary with the device added instead of changing the existing one,
            // so any reader that still holds the old dictionary does not see the change.
            DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal)
            {
                {device.Address, device}
            };

            if (Debug)
            {
                Log.Debug($"Device {deviceInfo.DebugString()} created!");
            }

            return device;
        }

        public override bool ReleaseDevice(BaseDevice device)
        {
            CheckDisposed();

            if (hwInterface == null)
            {
                return false;
            }

            // Only AntDevice instances are released here; any other device returns false.
            if (!(device is AntDevice antDevice))
            {
                return false;
            }

            if (Debug)
            {
                Log.Debug($"Disposing device {antDevice.DeviceInfo.DebugString()}!");
            }

            return base.ReleaseDevice(antDevice);
        }

        protected override void DoDisposeManaged()
        {
            // Reset runs before the state handler is removed.
            Reset();

            if (hwInterface != null)
            {
                hwInterface.AntStateChangedEvent -= HwInterfaceOnAntStateChangedEvent;
            }

            base.DoDisposeManaged();
        }

        protected override void DoDisposeUnmanaged()
        {
            base.DoDisposeUnmanaged();
            // The hardware interface is disposed only after the base unmanaged cleanup.
            hwInterface?.Dispose();
        }

        protected override void CheckDisposed()
        {
            base.CheckDisposed();
            // A disposed hardware interface makes the adapter count as disposed too.
            if (hwInterface != null && hwInterface.IsDisposed)
            {
                throw new ObjectDisposedException(nameof(hwInterface));
            }
        }

        public override SignalStrength SignalStrength(string deviceAddress)
        {
            // No signal strength is reported for ANT devices; null for any address.
            return null;
        }

        private void HwInterfaceOnAntStateChangedEvent(IAntHwInterface sender, AntState state)
        {
            State = StateFromNativeState(state);
        }

        private static DeviceAdapterState StateFromNativeState(AntState nativeState)
        {
            // Both Ready variants map to On, and any state not listed maps to Unknown.
            switch (nativeState)
            {
                case AntState.ReadyNoChannelAvailable:
                case AntState.Ready:
                    return DeviceAdapterState.On;
                case AntState.NotReady:
                    return DeviceAdapterState.NotReady;
                case AntState.Unavailable:
                    return DeviceAdapterState.Unavailable;
                case AntState.Disposed:
                    return DeviceAdapterState.Disposed;
                default:
                    return DeviceAdapterState.Unknown;
            }
        }
    }
}
