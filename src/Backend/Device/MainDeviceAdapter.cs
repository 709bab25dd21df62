/*
 * Combines several hardware and simulator device adapters into one IDeviceAdapter. The constructor
 * tries to create each sub-adapter in a fixed order, and each one is gated by the build
 * configuration and AppConfig switches. A sub-adapter that throws while being built is logged and
 * left out. Queries such as State, Interfaces and GetState merge the sub-adapters' answers, with
 * On taking priority over NotReady and NotReady over Unavailable. Commands such as Reset,
 * StartScan and StopScan go to every sub-adapter that is not disposed. CreateDevice and
 * SignalStrength return the first non-null answer in list order. Dispose disposes and drops all
 * sub-adapters, and most public methods then throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.Device.LorvaVo.HwInterface;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device
{
    [UsedImplicitly]
    public sealed class MainDeviceAdapter : IDeviceAdapter, IDisposable
    {
        public IBuildConfig BuildConfig { get; private set; }

        /// <summary>
        /// Passed to every sub-adapter constructor and set to null on Dispose.
        /// </summary>
        private IDeviceEnvironment settings;
        /// <summary>
        /// Kept in creation order, which decides which sub-adapter answers first in CreateDevice
        /// and SignalStrength.
        /// </summary>
        private readonly List<IDeviceAdapter> subAdapters = new List<IDeviceAdapter>();

        public MainDeviceAdapter(IDeviceEnvironment settings, IBuildConfig config = null)
        {
            if (Info) Log.Info("Device main manager starting");
            this.settings = settings;
            this.BuildConfig = config ?? IoC.Get<IBuildConfig>();

            // The gates are exclusive. A Lorvavo build can add only the Lorvavo hardware and
            // Lorvavo simulator adapters. Any other build can add only the Ant, BLE and plain
            // simulator adapters.
            CreateAntAdapter();
            CreateBleAdapter();
            CreateTgAdapter();
            CreateSimulatorAdapter();
            CreateTgSimulatorAdapter();

            if (Info) Log.Info("Device main manager started");
        }

        private void CreateAntAdapter()
        {
            if (BuildConfig.IsLorvavoApp) return;
            if (AppConfig.DisableAntAdapter) return;
            // Besides the build and config gates, the Ant adapter also needs the factory to report
            // ANT+ support.
            if (!AntDeviceAdapterFactory.AntPlusSupported) return;
            try
            {
                subAdapters.Add(new AntDeviceAdapter(settings));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to init AntDeviceAdapter: " + ex.Message);
            }
        }

        private void CreateBleAdapter()
        {
            if (BuildConfig.IsLorvavoApp) return;
            if (AppConfig.DisableBleAdapter) return;
            try
            {
                subAdapters.Add(new BleDeviceAdapter(settings));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to init BleDeviceAdapter: " + ex.Message);
            }
        }

        private void CreateTgAdapter()
        {
            if (!BuildConfig.IsLorvavoApp) return;
            if (AppConfig.DisableTgAdapter) return;
            // The hardware interface is skipped in the editor; the Lorvavo simulator adapter
            // below is still created there.
            if (BuildConfig.IsEditor) return;
            // The hardware interface is created before the try block, so only a failure in the
            // LorvaVoDeviceAdapter constructor is caught and logged here.
            ITgHwInterface tgInterface = TgHwInterfaceFactory.CreateHwInterface();

            try
            {
                LorvaVoDeviceAdapter techGymAdapter = new LorvaVoDeviceAdapter(tgInterface, settings);
                subAdapters.Add(techGymAdapter);
                // Logs which interface type was picked and the adapter's state right after
                // construction.
                if (Debug)
                    Log.Debug("Using {0} {1}: {2}", nameof(LorvaVoDeviceAdapter), tgInterface?.GetType(),
                        techGymAdapter.State);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to init {0} {1}: {2}", nameof(LorvaVoDeviceAdapter), tgInterface?.GetType(),
                    ex.Message);
            }
        }

        private void CreateSimulatorAdapter()
        {
            if (BuildConfig.IsLorvavoApp) return;
            try
            {
                subAdapters.Add(new SimulatorDeviceAdapter(settings));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to init SimulatorDeviceAdapter: " + ex.Message);
            }
        }

        private void CreateTgSimulatorAdapter()
        {
            if (!BuildConfig.IsLorvavoApp) return;
            if (AppConfig.DisableTgAdapter) return;
            ITgHwInterface tgInterface = TgHwInterfaceFactory.CreateSimulatorHwInterface();

            try
            {
                LorvaVoSimulatorDeviceAdapter techGymAdapter = new LorvaVoSimulatorDeviceAdapter(tgInterface, settings);
                subAdapters.Add(techGymAdapter);
                if (Debug)
                    Log.Debug("Using {0} {1}",
                        nameof(LorvaVoSimulatorDeviceAdapter), tgInterface.GetType());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to init {0} {1}: {2}", nameof(LorvaVoSimulatorDeviceAdapter),
                    tgInterface.GetType(), ex.Message);
            }
        }


        static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug output needs both the NLog debug level and the AppConfig per-adapter debug switch
        /// to be on.
        /// </summary>
        private static bool Debug
        {
            get { return Log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter; }
        }

        private static bool Info
        {
            get { return Log.IsInfoEnabled; }
        }


        /// <summary>
        /// State of device adapter.. Adapter in "On" state can connect and communicate with other devices
        /// </summary>
        public DeviceAdapterState State
        {
            get
            {
                // Disposed is checked first, because the list is cleared on Dispose and would
                // otherwise give Unavailable. For example, one sub-adapter On and one NotReady
                // gives On, and an empty list gives Unavailable.
                if (IsDisposed) return DeviceAdapterState.Disposed;
                if (subAdapters.Any(a => a.State == DeviceAdapterState.On))
                    return DeviceAdapterState.On;
                if (subAdapters.Any(a => a.State == DeviceAdapterState.NotReady))
                    return DeviceAdapterState.NotReady;
                return DeviceAdapterState.Unavailable;
            }
        }

        public bool IsScanning
        {
            get
            {
                // Disposed sub-adapters are skipped, so one that was disposed on its own does not
                // count as scanning.
                return subAdapters.Any(adapter => !adapter.IsDisposed && adapter.IsScanning);
            }
        }

        public bool IsDisposed { get; private set; }

        public IEnumerable<IDeviceAdapter> GetAdapters(Func<IDeviceAdapter, bool> filter)
        {
            // The filter runs lazily over the live list, so enumerating after Dispose yields
            // nothing because the list has been cleared.
            return subAdapters.Where(filter);
        }

        public IEnumerable<ConnectionInterface> Interfaces
        {
            get
            {
                // Only sub-adapters that are On contribute. Distinct removes an interface offered
                // by more than one of them.
                return subAdapters.Where(s => s.State == DeviceAdapterState.On).SelectMany(s => s.Interfaces)
                    .Distinct();
            }
        }

        public void Reset()
        {
            CheckDisposed();
            foreach (IDeviceAdapter adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
            {
                adapter.Reset();
            }
        }

        public SignalStrength SignalStrength(string deviceAddress)
        {
            CheckDisposed();
            // Asks sub-adapters in list order and stops at the first non-null result. If no
            // sub-adapter knows the address, or the list is empty, the result is null.
            foreach (IDeviceAdapter adapter in subAdapters)
            {
                SignalStrength result = adapter.SignalStrength(deviceAddress);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Could device adapter with specified connection interface discover new device
        /// </summary>
        public DeviceAdapterState GetState(ConnectionInterface connectionInterface)
        {
            if (IsDisposed) return DeviceAdapterState.Disposed;

            // Only sub-adapters that list this interface are considered, ranked the same way as
            // State. If no sub-adapter offers the interface, the result is Unavailable.
            IDeviceAdapter[] adapters = subAdapters.Where(m => m.Interfaces.Contains(connectionInterface)).ToArray();
            if (adapters.Any(adapter => adapter.State == DeviceAdapterState.On))
                return DeviceAdapterState.On;
            if (adapters.Any(adapter => adapter.State == DeviceAdapterState.NotReady))
                return DeviceAdapterState.NotReady;

            return DeviceAdapterState.Unavailable;
        }



        /// <summary>
        /// Start discovering new sensor devices.
        /// </summary>
        public bool StartScan()
        {
            CheckDisposed();
            bool result = false;
            foreach (IDeviceAdapter adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
            {
                // The |= operator does not short-circuit, so every sub-adapter is told to scan.
                // The result is true if at least one reported success.
                result |= adapter.StartScan();
            }
            return result;
        }

        /// <summary>
        /// Stop discovering new sensor devices.
        /// </summary>
        public void StopScan()
        {
            CheckDisposed();
            foreach (IDeviceAdapter adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
            {
                adapter.StopScan();
            }
        }

        public bool IsDeviceCreated(DeviceInfo deviceInfo)
        {
            // There is no disposed check here. After Dispose the list is empty, so this returns
            // false.
            return subAdapters.Any(adapter => adapter.IsDeviceCreated(deviceInfo));
        }

        /// <summary>
        /// Create new instance of Device and add to managed devices.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when adapter is disposed.</exception>
        public BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();
            if (deviceInfo == null)
                throw new ArgumentNullException("deviceInfo");

            if (Info) Log.Info("Creating device: " + deviceInfo.DebugString());

            // Sub-adapters are tried in list order. An exception from one is logged and the next
            // one is tried, so null means no sub-adapter produced a device.
            foreach (IDeviceAdapter adapter in subAdapters)
            {
                if (!adapter.IsDisposed)
                {
                    try
                    {
                        BaseDevice baseDevice = adapter.CreateDevice(deviceInfo);
                        if (baseDevice != null) return baseDevice;
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorOncePerAppOrDebug(ex, Debug,
                            () =>
                                string.Format("Unable to create device {0} on {1}", deviceInfo, adapter.GetType()),
                            "CreateDevice", adapter.GetType(), deviceInfo);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Set devices as no longer targeted by any adapter
        /// </summary>
        public bool ReleaseDevice(BaseDevice device)
        {
            CheckDisposed();
            if (Info) Log.Info("Releasing device: " + device.DeviceInfo.DebugString());
            // Any stops at the first sub-adapter that returns true, so later sub-adapters are not
            // asked to release the device.
            return subAdapters.Where(adapter => !adapter.IsDisposed).Any(adapter => adapter.ReleaseDevice(device));
        }

        /// <summary>
        /// Returns all sensor devices known to the device adapter at this moment.
        /// </summary>
        public IEnumerable<BaseDevice> GetDevices()
        {
            CheckDisposed();
            List<BaseDevice> result = new List<BaseDevice>();
            foreach (IDeviceAdapter adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
            {
                // Results are copied into a new list with no duplicate removal, so callers cannot
                // change the sub-adapters' collections.
                result.AddRange(adapter.GetDevices());
            }
            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls and the finalizer harmless once disposal has run.
            if (IsDisposed) return;

            // On the finalizer path, disposing is false, so only the flag is set and the
            // sub-adapters are not touched.
            if (disposing)
            {
                subAdapters.ForEach(s => s.Dispose());
                subAdapters.Clear();
                settings = null;
            }
            IsDisposed = true;
        }

        ~MainDeviceAdapter()
        {
            Dispose(false);
        }

        private void CheckDisposed()
        {
            // Thrown by most public members after Dispose. State, GetState, IsScanning and
            // IsDeviceCreated instead report the disposed or empty state.
            if (IsDisposed) throw new ObjectDisposedException("MainDeviceAdapter");
        }
    }
}
