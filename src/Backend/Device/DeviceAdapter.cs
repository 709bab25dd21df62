using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Base for one connection interface: tracks adapter state, the scan request, devices
    /// discovered in the current scan and devices created, all keyed by address.
    /// </summary>
    public abstract class DeviceAdapter : EventAggregatorSubscriber, IDeviceAdapter
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static bool Debug => Log.IsDebugEnabled && Settings.AppConfig.DebugAnyDeviceAdapter;

        /// <summary>
        /// Settings that will be passed to created device.
        /// </summary>
        protected IDeviceEnvironment EnvironmentSettings { get; }

        /// <summary>
        /// Set of found devices while scanning
        /// </summary>
        protected readonly Dictionary<string, DeviceInfo> DiscoveredDevicesInternal = new Dictionary<string, DeviceInfo>();

        /// <summary>
        /// Set of created devices
        /// </summary>
        protected Dictionary<string, BaseDevice> DevicesInternal = new Dictionary<string, BaseDevice>();

        private DeviceAdapterState state;
        /// <summary>
        /// Remembers a scan request made while the adapter was not On, so the scan starts as soon
        /// as the state turns On.
        /// </summary>
        private bool startScanFlag;
        protected abstract ConnectionInterface Interface { get; }

        protected DeviceAdapter(IDeviceEnvironment settings, IEventAggregator messenger = null)
            : base(messenger, true)
        {
            this.EnvironmentSettings = settings;
        }

        public IEnumerable<ConnectionInterface> Interfaces => new[] { Interface };

        /// <summary>
        ///     Get or set current adapter state.
        ///     Adapters send a notification if the state of bluetooth was changed
        /// </summary>
        public DeviceAdapterState State
        {
            get { return state; }
            protected set
            {
                // Repeated assignments of the same state publish nothing and do not touch
                // scanning.
                if(state == value)
                    return;

                state = value;

                // Published before the scan is started or stopped, so subscribers see the new
                // state first.
                messenger.PublishOnCurrentThread(new DeviceAdapterStateChangedMessage(Interface, state));

                // If new state is ON and a start discovery was request start now
                // otherwise not interested in discovering
                if(State == DeviceAdapterState.On)
                {
                    if(startScanFlag)
                    {
                        StartScan();
                    }
                }
                else
                {
                    // Any state other than On stops a running scan; StopScan also clears the
                    // pending request flag.
                    if(IsScanning)
                    {
                        StopScan();
                    }
                }
            }
        }

        public bool IsScanning { get; private set; }

        /// <summary>
        ///     True if the adapter was disposed otherwise false
        /// </summary>
        public virtual bool IsDisposed => State == DeviceAdapterState.Disposed;

        public virtual void Reset()
        {
            CheckDisposed();

            if(Debug)
            {
                Log.Debug($"{GetType().Name} resetting!");
            }

            StopScan();
            DiscoveredDevicesInternal.Clear();

            foreach(BaseDevice device in DevicesInternal.Values)
            {
                device.Release();
            }

            DevicesInternal.Clear();

            if(Debug)
            {
                Log.Debug($"{GetType().Name} reset!");
            }
        }

        public DeviceAdapterState GetState(ConnectionInterface connectionInterface)
        {
            // An adapter reports only its own interface; every other interface is Unavailable.
            if(!connectionInterface.Equals(Interface))
                return DeviceAdapterState.Unavailable;

            return State;
        }

        /// <summary>
        ///     Start discovery for devices.
        /// </summary>
        public bool StartScan()
        {
            CheckDisposed();

            // Set before the state check so that a request made while the adapter is off is kept
            // and replayed by the State setter.
            startScanFlag = true;

            if(State != DeviceAdapterState.On)
            {
                if(Debug)
                {
                    Log.Debug(string.Format("Adapter {0} is not ready! Current state {1}", GetType().Name, State));
                }

                return false;
            }

            if(IsScanning)
            {
                if(Debug)
                {
                    Log.Debug($"Scan {GetType().Name} in progress!");
                }

                // Calling StartScan twice without StopScan throws instead of restarting the scan.
                throw new InvalidOperationException("For now we do not support starting scan multiple times");
            }

            if(Debug)
            {
                Log.Debug($"Scan {GetType().Name} starting!");
            }

            // Discovery results are per scan, so the previous scan's list is dropped.
            DiscoveredDevicesInternal.Clear();

            // publish already connected devices to allow for UI to setup them. It is necessary before ScanResults are sent.
            foreach(var device in DevicesInternal.Values)
            {
                if(Debug)
                {
                    Log.Debug($"{GetType().Name} Adding already connected device: {device.DeviceInfo.DebugString()}");
                }

                // Created devices are re-announced ahead of fresh results, because a scan may not
                // report devices that are already connected.
                PublishDiscoveredDeviceMessage(device.DeviceInfo);
            }

            // IsScanning stays false if the concrete adapter fails to start.
            return (IsScanning = StartScanInternal());
        }

        /// <summary>
        ///     Stop the discovery
        /// </summary>
        public void StopScan()
        {
            CheckDisposed();

            // Cleared even when no scan is running, cancelling a pending request made while the
            // adapter was off.
            startScanFlag = false;

            if(!IsScanning)
            {
                // Already not scanning just return
                return;
            }

            if(Debug)
            {
                Log.Debug($"Scan {GetType().Name} stopping!");
            }

            // Cleared before the concrete stop runs, so a throwing StopScanInternal still leaves
            // the adapter marked as not scanning.
            IsScanning = false;
            StopScanInternal();
        }

        protected void PublishDiscoveredDeviceMessage(DeviceInfo info)
        {
            messenger.PublishOnCurrentThread(new DeviceDiscoveredMessage(info));
        }

        /// <summary>
        ///     Test if is a device was created
        /// </summary>
        /// <param name="deviceInfo">Info of device. The address in DeviceInfo are used to identify the device</param>
        /// <returns>True if device was created otherwise false</returns>
        public bool IsDeviceCreated(DeviceInfo deviceInfo)
        {
            // Lookup is by address only, so a device with the same address on any other info
            // counts as created.
            return DevicesInternal.ContainsKey(deviceInfo.Address);
        }

        public abstract BaseDevice CreateDevice(DeviceInfo deviceInfo);

        /// <summary>
        ///     Release a device from the adapter if possible
        /// </summary>
        /// <returns>True if device could be release otherwise false</returns>
        public virtual bool ReleaseDevice(BaseDevice device)
        {
            CheckDisposed();

            // Only devices this adapter holds are released; others return false untouched.
            if (DevicesInternal.ContainsKey(device.Address))
            {
                try
                {
                    device.Release();
                }
                catch(Exception e)
                {
                    // Release and dispose failures are logged and swallowed so the device is still
                    // removed from the dictionary.
                    Log.Warn(e, "Exception releasing device");
                }

                try
                {
                    device.Dispose();
                }
                catch(Exception exception)
                {
                    Log.Warn(exception, "Exception disposing device");
                }

                return DevicesInternal.Remove(device.Address);
            }

            return false;
        }

        public IEnumerable<BaseDevice> GetDevices()
        {
            return DevicesInternal.Values;
        }

        /// <summary>
        /// Setting Disposed goes through the State setter, so a state-changed message is published;
        /// afterwards CheckDisposed makes public calls throw.
        /// </summary>
        protected override void DoDisposeManaged()
        {
            if(State != DeviceAdapterState.Disposed)
            {
                if(IsScanning)
                {
                    StopScan();
                }

                State = DeviceAdapterState.Disposed;
            }
        }

        protected virtual void CheckDisposed()
        {
            if(State == DeviceAdapterState.Disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>
        ///     Start scan bluetooth device
        /// </summary>
        /// <returns>True if scan is run successful otherwise false</returns>
        protected abstract bool StartScanInternal();

        /// <summary>
        ///     Stop scan bluetooth device
        /// </summary>
        protected abstract void StopScanInternal();

        public abstract SignalStrength SignalStrength(string deviceAddress);
    }
}
