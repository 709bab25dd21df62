/*
 * Fills a device set's cycling power, controllable, heart rate and cadence sources with devices
 * found during a timed scan. Discovery, info and connection-status messages keep a table of
 * scanned devices by address. While the scan runs, each discovery may start connecting one power
 * device at a time, ranked by interface priority and bounded by a timer for each attempt. Once
 * power is set, that device is also offered as the controllable and cadence source, and the
 * remaining sources connect under one shared timer. Completion invokes a callback and disposes the
 * controller, while Cancel clears the sources instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Device.Analytics;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Device;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// <para>The controller consist of 3 phases:</para>
    /// <para> - Scanning - scanning for all kind of available devices - this phase duration is given
    /// by the <see cref="scanTimeout" /> parameter</para>
    /// <para> - Power device connection - finds any cycling power device and connects to it -
    /// each connection attempt is limited by the <see cref="deviceConnectTimeout" /></para>
    /// <para> - Other devices - finds all other required sources and connects to them -
    /// this phase is limited by the <see cref="deviceConnectTimeout" /></para>
    /// <para>If there is compatible device available to all sources and the connection itself take less time
    /// then the phases duration time, the autoscan can finish earlier.</para>
    /// </summary>
    public class AutoscanController : EventAggregatorSubscriber,
                                      IHandle<DeviceDiscoveredMessage>,
                                      IHandle<DeviceInfoChangedMessage>,
                                      IHandle<DeviceConnectionStatusChangedMessage>
    {
        private readonly DeviceSetManager           deviceSetManager;

        /// <summary>
        /// Holds the latest DeviceInfo per address, and a repeated address replaces the older
        /// entry. Entries are never removed, so candidates are looked up here in every phase.
        /// </summary>
        private readonly Dictionary<string,DeviceInfo> scannedDevices = new Dictionary<string,DeviceInfo>();
        /// <summary>
        /// Records the addresses already attempted for each source type, so GetDevicesByType never
        /// offers the same device twice for one type; a device tried as power can still be tried as
        /// heart rate.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, HashSet<string>> triedDevices 
            = new Dictionary<DeviceSourceType, HashSet<string>>();
        /// <summary>
        /// Holds at most one device per source type that is waiting for its connection to finish.
        /// The same device may sit under several types at once, which is why status changes are
        /// matched by address.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, BaseDevice> connectingDevices 
            = new Dictionary<DeviceSourceType, BaseDevice>();        
        /// <summary>
        /// Default phase lengths. The connect timeout bounds each power attempt and, separately,
        /// the whole phase for the other sources.
        /// </summary>
        private readonly TimeSpan    scanTimeout          = TimeSpan.FromSeconds(15);
        private readonly TimeSpan    deviceConnectTimeout = TimeSpan.FromSeconds(30);
        private readonly IAutoscanAnalytics             autoscanAnalytics;
        private readonly ISensorAnalyticsManager        sensorAnalyticsManager;
        private readonly Action            completedAction;
        /// <summary>
        /// Non-null only while the scan phase runs. Its null value tells the handlers that the scan
        /// is over and lets completion go ahead once nothing is pending.
        /// </summary>
        private          Timer             scanTimer;
        /// <summary>
        /// Timer for the current power connection attempt; a new one is created for each attempt
        /// and disposed when that attempt ends.
        /// </summary>
        private          Timer             powerTimer;
        /// <summary>
        /// Created once, on first entry to the other-sources phase, and never restarted, so all
        /// other sources share one deadline.
        /// </summary>
        private          Timer             otherTimer;
        /// <summary>
        /// Value of SetMultipleSources before the constructor switched it off; it is put back on
        /// completion and on disposal.
        /// </summary>
        private readonly bool              setMultipleSourcesSavedState;

        /// <summary>
        /// Order in which the remaining sources are attempted once power is handled.
        /// </summary>
        private static readonly DeviceSourceType[] OtherSourceTypes =
        {
            DeviceSourceType.CyclingControllable,
            DeviceSourceType.HeartRate,
            DeviceSourceType.CyclingCadence,
        };

        private static readonly               ILogger Log                = SydenorLogger.GetLogger();
        /// <summary>
        /// Debug logging needs both the logger's debug level and the device-adapter debug setting.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugDeviceAdapter;

        /// <summary>
        /// Throws ArgumentNullException when the callback or any service resolved from IoC is null.
        /// A scan or connect timeout passed here overrides the 15 s or 30 s default, and scanning
        /// starts right away.
        /// </summary>
        public AutoscanController([NotNull] Action autoscanCompletedAction, AutoscanStartFromType from,
                                  TimeSpan? scan = null, TimeSpan? connection = null) : base(null, true)
        {
            completedAction = autoscanCompletedAction ?? throw new ArgumentNullException(nameof(autoscanCompletedAction));
            if (scan.HasValue)
            {
                scanTimeout = scan.Value;
            }
            if (connection.HasValue)
            {
                deviceConnectTimeout = connection.Value;
            }
            deviceSetManager       =  IoC.Get<DeviceSetManager>() ?? throw new ArgumentNullException("DeviceSetManager");
            autoscanAnalytics      =  IoC.Get<IAutoscanAnalytics>() ?? throw new ArgumentNullException("IAutoscanAnalytics");
            sensorAnalyticsManager =  IoC.Get<ISensorAnalyticsManager>() ?? throw new ArgumentNullException("ISensorAnalyticsManager");
            // One set per enum value, so triedDevices[type] never throws KeyNotFoundException for
            // any source type.
            foreach (var type in (DeviceSourceType[]) Enum.GetValues(typeof(DeviceSourceType)))
            {
                triedDevices.Add(type, new HashSet<string>());
            }
            setMultipleSourcesSavedState   = deviceSetManager.SetMultipleSources;
            // Kept off until completion or disposal restores the saved value.
            deviceSetManager.SetMultipleSources = false;

            deviceSetManager.DeviceSet.SampleChanged += DeviceSetOnSampleChanged;

            // Only logged; autoscan goes on with the devices already present.
            if (deviceSetManager.DeviceSet.HasAnyDevice())
            {
                Log.Error("Device set contains some connected devices, autoscan was executed - it should not");
            }

            // One-shot timer: it is due after scanTimeout with an infinite period, so
            // OnScanTimeout runs once.
            scanTimer = new Timer(new UITimerCallbackMonitor(OnScanTimeout).TimerCallback, null, scanTimeout, Timeout.InfiniteTimeSpan);
            Progress  = AutoscanProgress.Scan;
            deviceSetManager.DeviceAdapter.StartScan();

            autoscanAnalytics.StartDeviceScan(from, deviceSetManager.DeviceAdapter.Interfaces);
            sensorAnalyticsManager.ConnectionStarted();
        }

        #region Listening

        /// <summary>
        /// Timers go first so that late callbacks find null fields and return. Then the scan is
        /// stopped, pending entries are dropped, the sample handler is detached and the
        /// multiple-sources flag is restored.
        /// </summary>
        protected override void DoDisposeManaged()
        {
            DisposeTimers();
            CleanupBikeManger();
            connectingDevices.Clear();

            deviceSetManager.DeviceSet.SampleChanged -= DeviceSetOnSampleChanged;

            deviceSetManager.SetMultipleSources = setMultipleSourcesSavedState;
        }

        /// <summary>
        /// Records the device and, only while the scan phase runs, tries to start a power
        /// connection. After the scan, new devices are stored but start nothing here.
        /// </summary>
        public void Handle(DeviceDiscoveredMessage message)
        {
            if (Disposed)
            {
                return;
            }
            var info = message.DeviceInfo;
            UpdateDeviceInfo(info);
            if (scanTimer == null)
            {
                return;
            }
            CheckAndSetPowerSource();
        }

        /// <summary>
        /// Refreshes stored info only; an info change starts no connection attempt.
        /// </summary>
        public void Handle(DeviceInfoChangedMessage message)
        {
            if (Disposed)
            {
                return;
            }
            UpdateDeviceInfo(message.DeviceInfo);
        }

        /// <summary>
        /// Routes status changes of pending devices. A disconnect drops them and moves on to the
        /// next candidate, a finished connection hands the device to power or other-source
        /// processing, and any other status is ignored.
        /// </summary>
        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            if (Disposed)
            {
                return;
            }
            var device = message.Device;
            if (device == null)
            {
                return;
            }
            if (Debug)
            {
                Log.Debug($"Connection status update {device.Address}: {device.ConnectionStatus}");
            }
            //check and invoke every time, handle scenario where device is not available and should be replaced by another device ex same device on sensors on ANT a BTEliterBT
            var connectingAddressDevices = new List<KeyValuePair<DeviceSourceType,BaseDevice>>(connectingDevices.Where(pair => pair.Value.Address == device.Address));

            // The matches were copied into a list so that entries can be removed from
            // connectingDevices inside this loop without breaking the enumeration.
            if (device.ConnectionStatus == DeviceConnectionStatus.Disconnected)
            {
                foreach (var deviceConnecting in connectingAddressDevices)
                {
                    if (deviceConnecting.Key == DeviceSourceType.CyclingPower)
                    {
                        // A dropped power device ends its attempt, so its timer must not fire
                        // later.
                        DisposePowerTimer();
                    }
                    connectingDevices.Remove(deviceConnecting.Key);
                }
                // The current phase decides which search continues. Completion is checked
                // afterwards, because the disconnect may have emptied the pending table after the
                // scan.
                if (Progress == AutoscanProgress.ConnectPower)
                {
                    CheckAndSetPowerSource();
                }
                else
                {
                    CheckAndSetOtherSources();
                }
                CheckDoneAndInvoke();
                return;
            }

            // Statuses that are neither disconnected nor connected are ignored, and the pending
            // entry and any timer stay in place.
            if (!device.IsConnected)
            {
                return;
            }

            // A connected pending power device is handled first and the method returns, so if the
            // same address is also pending for another type, that entry is not processed in this
            // call.
            if (connectingDevices.ContainsKey(DeviceSourceType.CyclingPower)
             && connectingDevices[DeviceSourceType.CyclingPower]?.Address == device.Address)
            {
                OnPowerDeviceProcessed(device);
                return;
            }

            foreach (var pair in connectingAddressDevices)
            {
                OnOtherDeviceProcessed(pair.Key, pair.Value);
            }
        }

        #endregion

        #region Properties

        public AutoscanProgress Progress { get; private set; }

        #endregion

        /// <summary>
        /// Throws ObjectDisposedException when the controller, its manager or the adapter is
        /// already disposed. Otherwise it clears the sources, reports a user cancel and disposes
        /// without invoking the completion callback.
        /// </summary>
        public void Cancel()
        {
            CheckDisposed();
            CancelInternal(true);
            Dispose();
        }

        /// <summary>
        /// Clears all four sources, including any set during this run, then sends the connection
        /// analytics without awaiting them and reports either a cancel or a finished scan.
        /// </summary>
        private void CancelInternal(bool cancelledByUser = false)
        {
            //need to be called before dispose, for the sampleChanges to reflect old source
            deviceSetManager?.SetSource(DeviceSourceType.CyclingPower, null);
            deviceSetManager?.SetSource(DeviceSourceType.HeartRate, null);
            deviceSetManager?.SetSource(DeviceSourceType.CyclingCadence, null);
            deviceSetManager?.SetSource(DeviceSourceType.CyclingControllable, null);
            sensorAnalyticsManager
               .CreateAndSendAutoConnectionAsync(deviceSetManager?.DeviceSet, deviceSetManager?.DeviceAdapter?.Interfaces, cancelledByUser).AsyncCall();
            if (cancelledByUser)
            {
                autoscanAnalytics.Cancel();
            }
            else
            {
                autoscanAnalytics.Done(deviceSetManager?.DeviceSet);
            }
        }

        #region Device set completion

        /// <summary>
        /// Finishes when the set is complete, or when the scan is over and no device is pending.
        /// For example, after the scan timed out, a heart rate strap still connecting means
        /// waiting, while its disconnect with no other candidate finishes.
        /// </summary>
        private void CheckDoneAndInvoke()
        {
            if (IsDeviceSetComplete() || (scanTimer == null && connectingDevices.IsNullOrEmpty()))
            {
                if (Debug)
                {
                    Log.Debug("Autoscan completed");
                }
                deviceSetManager.SetMultipleSources = setMultipleSourcesSavedState;
                InvokeDoneInternal();
            }
        }

        /// <summary>
        /// Reports the final set, runs the callback and disposes; a call after disposal only logs a
        /// warning.
        /// </summary>
        private void InvokeDoneInternal()
        {
            if (Disposed)
            {
                Log.Warn("Autoscan completed should be invoked on already disposed controller");
                return;
            }
            //need to be called before dispose, for the sampleChanges to reflect old source
            sensorAnalyticsManager.CreateAndSendAutoConnectionAsync(deviceSetManager?.DeviceSet, deviceSetManager?.DeviceAdapter?.Interfaces, false).AsyncCall();
            autoscanAnalytics.Done(deviceSetManager.DeviceSet);
            // A throwing callback is logged so that Dispose below still runs.
            try
            {
                completedAction.Invoke();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Device autoscan completed action error");
            }
            Dispose();
        }

        private bool IsDeviceSetComplete() => deviceSetManager.DeviceSet.IsDeviceSetComplete();

        #endregion


        /// <summary>
        /// Advances the power phase. With power already set it moves to the other sources, with a
        /// power device pending it waits, and otherwise it tries the highest-priority untried power
        /// candidate.
        /// </summary>
        private void CheckAndSetPowerSource()
        {
            // After the scan phase no further power device is tried. All sources are cleared as in
            // a cancel that was not started by the user, completion is checked and the controller
            // is disposed.
            if (scanTimer == null)
            {
                CancelInternal();
                CheckDoneAndInvoke();
                Dispose();
                return;
            }
            if (deviceSetManager.GetDevice(DeviceSourceType.CyclingPower) != null)
            {
                CheckAndSetOtherSources();
                return;
            }

            if (connectingDevices.ContainsKey(DeviceSourceType.CyclingPower))
            {
                //waiting for device to be connected
                return;
            }

            var next = GetDevicesByType(DeviceSourceType.CyclingPower).FirstOrDefault();
            if (next == null)
            {
                // No candidate yet; the next discovery during the scan calls this again.
                return;
            }
                
            Progress = AutoscanProgress.ConnectPower;

            // Marked before creation so that a failed creation is not retried. Each recursive pass
            // adds one address, so the recursion ends when the candidates run out.
            triedDevices[DeviceSourceType.CyclingPower].Add(next.Address);
            var device = deviceSetManager.DeviceAdapter.CreateDevice(next);
            if (device == null)
            {
                //device not created, no need to wait, immediatelly search for another device
                CheckAndSetPowerSource();
                return;
            }
            if (device.IsConnected)
            {
                OnPowerDeviceProcessed(device);
                return;
            }
            connectingDevices[DeviceSourceType.CyclingPower] = device;
            // Each attempt gets its own one-shot timer; OnPowerDeviceConnectionTimeout then
            // releases the device and moves to the next candidate.
            powerTimer = new Timer(new UITimerCallbackMonitor(OnPowerDeviceConnectionTimeout).TimerCallback, null, deviceConnectTimeout, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Ends the scan phase: stops scanning, clears scanTimer and checks whether autoscan can
        /// finish now.
        /// </summary>
        private void OnScanTimeout(object state)
        {
            if (scanTimer == null)
            {
                //stale callback
                return;
            }
            if (Disposed)
            {
                Log.Warn("Autoscan scan timer callback invoked on already disposed controller");
                return;
            }
            if (Debug)
            {
                Log.Debug($"Autoscan finished, timeout elapsed!");
            }

            deviceSetManager.DeviceAdapter.StopScan();
            // Nulling scanTimer is the phase switch read by the discovery handler, the power
            // search and the completion check.
            DisposeScanTimer();
            CheckDoneAndInvoke();
        }

        /// <summary>
        /// Abandons the pending power device after the timeout, releases it through the adapter and
        /// tries the next power candidate, which ends autoscan if the scan is already over.
        /// </summary>
        private void OnPowerDeviceConnectionTimeout(object state)
        {
            if (powerTimer == null)
            {
                //stale callback
                return;
            }
            if (Disposed)
            {
                Log.Warn("Autoscan power device connection timer callback invoked on already disposed controller");
                return;
            }
            if (Debug)
            {
                Log.Debug($"{DeviceSourceType.CyclingPower} device connection timeout");
            }

            var powerDevice = connectingDevices.ContainsKey(DeviceSourceType.CyclingPower) ? connectingDevices[DeviceSourceType.CyclingPower] : null;
            DisposePowerTimer();

            connectingDevices.Remove(DeviceSourceType.CyclingPower);
            deviceSetManager.DeviceAdapter.ReleaseDevice(powerDevice);
            CheckAndSetPowerSource();
        }

        /// <summary>
        /// Finishes one power attempt. A null device goes straight to the next candidate, a
        /// connected device that the manager accepts becomes the power source, and any other
        /// outcome is treated as a failure.
        /// </summary>
        private void OnPowerDeviceProcessed(BaseDevice device)
        {
            DisposePowerTimer();
            connectingDevices.Remove(DeviceSourceType.CyclingPower);
            if (Debug)
            {
                Log.Debug($"{DeviceSourceType.CyclingPower} device processed: {device?.Address}");
            }
            if (device == null)
            {
                //device not created, no need to wait, immediatelly search for another device
                CheckAndSetPowerSource();
                return;
            }
            if (device.IsConnected && TrySetDeviceAsType(DeviceSourceType.CyclingPower, device))
            {
                OnPowerSourceSet(device);
            }
            else
            {
                OnPowerDeviceSetFailed(device);
            }
        }

        /// <summary>
        /// The power device also fills the controllable and cadence sources when its info supports
        /// them, and only then are the remaining sources searched.
        /// </summary>
        private void OnPowerSourceSet(BaseDevice device)
        {
            //We can try set as other device.
            TrySetPowerDeviceAsType(device, DeviceSourceType.CyclingControllable);
            TrySetPowerDeviceAsType(device, DeviceSourceType.CyclingCadence);
            CheckAndSetOtherSources();
        }

        /// <summary>
        /// Releases the rejected device, records it as failed and tries the next power candidate.
        /// </summary>
        private void OnPowerDeviceSetFailed(BaseDevice device)
        {
            deviceSetManager.DeviceAdapter.ReleaseDevice(device);
            autoscanAnalytics.AddFailDevice(device);
            CheckAndSetPowerSource();
        }

        /// <summary>
        /// The device is marked as tried for that type whether or not SetSource succeeds, so it is
        /// not offered again as that type; a failure here is only logged.
        /// </summary>
        private void TrySetPowerDeviceAsType(BaseDevice device, DeviceSourceType type)
        {
            if (device.DeviceInfo.SupportedSourceTypes.HasFlag(type))
            {
                triedDevices[type].Add(device.Address);
                TrySetDeviceAsType(type, device);
            }
        }

        /// <summary>
        /// Enters the other-sources phase. It finishes at once if the set is complete; otherwise it
        /// starts the shared timer and tries a candidate for each other source type that is still
        /// empty.
        /// </summary>
        private void CheckAndSetOtherSources()
        {
            if (IsDeviceSetComplete())
            {
                CheckDoneAndInvoke();
                return;
            }

            // For example, with power also set as controllable, only heart rate and cadence remain
            // here.
            var leftSources = OtherSourceTypes.Where(type => deviceSetManager.GetDevice(type) == null).ToList();

            // All three types filled while the set reports itself incomplete means nothing more
            // can be done here, so completion is checked under its other condition.
            if (!leftSources.Any())
            {
                Log.Warn("No source left to set by autoscan, but device set not complete");
                CheckDoneAndInvoke();
                return;
            }

            Progress = AutoscanProgress.ConnectOther;

            if (otherTimer == null)
            {
                otherTimer = new Timer(new UITimerCallbackMonitor(OnOtherDeviceConnectionTimeout).TimerCallback, null, deviceConnectTimeout, Timeout.InfiniteTimeSpan);
            }

            foreach (var type in leftSources)
            {
                CheckAndSetSource(type);
            }
        }
        
        /// <summary>
        /// Tries one candidate for a single source type and skips types that are already set or
        /// pending. Unlike the power search, it sets no timer and relies on the shared
        /// other-sources timer.
        /// </summary>
        private void CheckAndSetSource(DeviceSourceType type)
        {
            if (deviceSetManager.GetDevice(type) != null)
            {
                return;
            }
            //already connecting
            if (connectingDevices.Keys.Any(t => t == type))
            {
                return;
            }
            var next = GetDevicesByType(type).FirstOrDefault();

            if (next == null)
            {
                return;
            }
            // Marked before creation so that the recursion below ends once the type has no untried
            // candidates.
            triedDevices[type].Add(next.Address);
            var device = deviceSetManager.DeviceAdapter.CreateDevice(next);
            if (device == null)
            {
                // The failed creation is recorded with its DeviceInfo, since no device object
                // exists.
                autoscanAnalytics.AddFailDevice(next);
                //device not created, no need to wait, immediatelly search for another device
                CheckAndSetSource(type);
                return;
            }
            if (Debug)
            {
                Log.Debug($"Adding device to connect to {type}: {device.Address}");
            }

            if (device.IsConnected)
            {
                OnOtherDeviceProcessed(type, device);
                return;
            }
            connectingDevices[type] = device;
        }

        /// <summary>
        /// When the shared deadline passes, autoscan completes with whatever sources were set, even
        /// if devices are still pending.
        /// </summary>
        private void OnOtherDeviceConnectionTimeout(object state)
        {
            if (otherTimer == null)
            {
                //stale callback
                return;
            }
            if (Disposed)
            {
                Log.Warn("Autoscan other device connection timer callback invoked on already disposed controller");
                return;
            }
            if (Debug)
            {
                Log.Debug("Other devices connection timeout");
            }
            InvokeDoneInternal();
        }

        /// <summary>
        /// Finishes a pending connection for one type. Success checks for completion, while a
        /// failure releases the device where allowed and tries the next candidate for that type.
        /// </summary>
        private void OnOtherDeviceProcessed(DeviceSourceType type, BaseDevice device)
        {
            connectingDevices.Remove(type);
            if (Debug)
            {
                Log.Debug($"{type} device processed: {device?.Address}");
            }
            if (device == null)
            {
                //device not created, no need to wait, immediatelly search for another device
                CheckAndSetSource(type);
                return;
            }
            if (device.IsConnected && TrySetDeviceAsType(type, device))
            {
                OnOtherDeviceSet(device);
            }
            else
            {
                OnOtherDeviceSetFailed(type, device);
            }
        }

        private void OnOtherDeviceSet(BaseDevice device)
        {
            CheckDoneAndInvoke();
        }

        private void OnOtherDeviceSetFailed(DeviceSourceType type, BaseDevice device)
        {
            //Do not release devices that are are being connected
            if (connectingDevices.Values.All(d => d != device) && 
                !deviceSetManager.DeviceSet.SourceDevices.Contains(device))
            {
                // A failed device is also kept when it already serves the set, such as a power
                // device that could not be set as cadence.
                deviceSetManager.DeviceAdapter.ReleaseDevice(device);
            }
            autoscanAnalytics.AddFailDevice(device);
            CheckAndSetSource(type); 
        }

        #region Devices

        /// <summary>
        /// Sorts ascending by interface priority value, so a device with priority 1 is tried before
        /// one with priority 2.
        /// </summary>
        private static int InterfaceComparison(DeviceInfo i1, DeviceInfo i2)
        {
            return i1.Interface.Priority().CompareTo(i2.Interface.Priority());
        }

        /// <summary>
        /// Accepts only the four source types autoscan fills. Any other type throws inside the try
        /// and, like a failing SetSource, yields false with a warning.
        /// </summary>
        private bool TrySetDeviceAsType(DeviceSourceType type, BaseDevice device)
        {
            try
            {
                switch (type)
                {
                    case DeviceSourceType.CyclingPower:
                    case DeviceSourceType.HeartRate:
                    case DeviceSourceType.CyclingCadence:
                    case DeviceSourceType.CyclingControllable:
                        deviceSetManager.SetSource(type, device);
                        if (Debug)
                        {
                            Log.Debug($"Successful set {type} source: {device?.Address}");
                        }
                        return true;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, $"AutoScan - Unable to set {device?.DeviceInfo} as {type}");
                return false;
            }
        }

        /// <summary>
        /// Returns untried devices whose supported-type flags include the type, best interface
        /// first; HasFlag lets a device that supports several types appear for each of them.
        /// </summary>
        private Queue<DeviceInfo> GetDevicesByType(DeviceSourceType type)
        {
            return GetDevicesByPredicate(info => !triedDevices[type].Contains(info.Address) && info.SupportedSourceTypes.HasFlag(type),
                (info1, info2) =>
                {
                    return InterfaceComparison(info1, info2);
                });
        }

        private Queue<DeviceInfo> GetDevicesByPredicate(Func<DeviceInfo, bool> predicate, Comparison<DeviceInfo> comparision = null)
        {
            var list = scannedDevices.Values.Where(predicate).ToList();
            return SortToQueue(list, comparision);
        }

        private static Queue<DeviceInfo> SortToQueue(List<DeviceInfo> list, Comparison<DeviceInfo> comparision = null)
        {
            // List.Sort is not stable, so candidates with equal priority may come out in any
            // order.
            list.Sort(comparision ?? InterfaceComparison);
            return new Queue<DeviceInfo>(list);
        }

        /// <summary>
        /// Availability is reported to analytics on every update, so the same device may be
        /// reported more than once.
        /// </summary>
        private void UpdateDeviceInfo(DeviceInfo info)
        {
            scannedDevices[info.Address] = info;
            autoscanAnalytics.AddAvailableDevice(info);
        }

        #endregion

        /// <summary>
        /// Checks the controller first, then the manager, then its adapter, and each check throws
        /// ObjectDisposedException.
        /// </summary>
        private void CheckDisposed()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(nameof(AutoscanController));
            }
            if (deviceSetManager.IsDisposed)
            {
                throw new ObjectDisposedException(nameof(deviceSetManager));
            }
            if (deviceSetManager.DeviceAdapter.IsDisposed)
            {
                throw new ObjectDisposedException(nameof(deviceSetManager.DeviceAdapter));
            }
        }

        #region Timers

        /// <summary>
        /// Disposing and nulling the field makes any callback already queued return at its null
        /// check.
        /// </summary>
        private void DisposeScanTimer()
        {
            if (scanTimer != null)
            {
                scanTimer.Dispose();
                scanTimer = null;
            }
        }

        private void DisposePowerTimer()
        {
            if (powerTimer != null)
            {
                powerTimer.Dispose();
                powerTimer = null;
            }
        }

        private void DisposeOtherTimer()
        {
            if (otherTimer != null)
            {
                otherTimer.Dispose();
                otherTimer = null;
            }
        }

        private void DisposeTimers()
        {
            DisposeScanTimer();
            DisposePowerTimer();
            DisposeOtherTimer();
        }

        #endregion

        /// <summary>
        /// Passes only valid power samples from this manager's own device set to analytics.
        /// </summary>
        private void DeviceSetOnSampleChanged(object sender, TrainingSample sample)
        {
            if (sender != deviceSetManager.DeviceSet)
            {
                return;
            }

            if (sample.Type != SydenorAttribute.Power)
            {
                return;
            }
            if (!TrainingSampleValidator.IsValid(sample))
            {
                return;
            }

            autoscanAnalytics.SetReceivedPower(sample.Value);
        }

        /// <summary>
        /// Warns when the manager or its adapter is missing. Then, if the manager is not disposed,
        /// it stops scanning and calls ReleaseRemovedDevices.
        /// </summary>
        private void CleanupBikeManger()
        {
            if (deviceSetManager == null)
            {
                Log.Warn("deviceSetManager null, should not happen");

            }
            else if (deviceSetManager.DeviceAdapter == null)
            {
                Log.Warn("DeviceAdapter null, should not happen");
            }

            if (deviceSetManager != null && !deviceSetManager.IsDisposed)
            {
                deviceSetManager.DeviceAdapter?.StopScan();
                deviceSetManager.ReleaseRemovedDevices();
            }
        }
    }
}
