/*
 * Shows the devices found during a scan so the user can pick one as the source for a single
 * DeviceSourceType. ScanListView owns the list, a waiting-indicator overlay and its
 * ScanListViewController. The controller must get the source type before its Start runs. In Start
 * it hands the type to the view, which creates the ScannedDevicesDataSource, and then the scan
 * begins. Discovery and info messages add or replace rows, filtered by the source type until
 * ShowAllDevices is called. Choosing a row either assigns an already connected device at once, or
 * keeps it pending until a status message for that device, a cancel or destruction settles it, and
 * these settlements are logged to analytics.
 */
using static Sydenor.I18n;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using UnityEngine;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Utils.Threading;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils.Clocks;
using PeldaRia.UI.FlashMessage;
using Sydenor.Backend.Device.Extensions;
using Sydenor.UI.Factories;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Ble;
using Caliburn.Micro;
using Sydenor.Backend.Logging;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Device.Analytics;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// List view whose rows come from a ScannedDevicesDataSource that is created once in
    /// SetSourceType. Until then DataSource is null.
    /// </summary>
    public class ScanListView : UIListView
    {
        public UIRect scanProgressOverlay;
        public UIWaitingIndicatorView scanProgressIndicator;
        private DeviceSourceType type;

        public ScanListViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // Initialize and OnDestroy subscribe and unsubscribe Controller.ItemSelected, so the
            // controller has to exist by then.
            Controller = AddComponent<ScanListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            OnVisibleItemsChanged.AddListener(UpdateVisibleItems);
            OnItemSelected.AddListener(Controller.ItemSelected);

            ListViewFactory.SetStyle(this);

            // The overlay is a child rect that holds the waiting indicator. It is shown straight
            // away, and LayoutChildren resizes it depending on whether any devices are listed.
            scanProgressOverlay = Create<UIRect>(transform);
            scanProgressIndicator = Create<UIWaitingIndicatorView>(scanProgressOverlay.transform);
            scanProgressIndicator.SetTarget(scanProgressOverlay);
            scanProgressIndicator.Show();
        }

        protected override void OnDestroy()
        {
            OnVisibleItemsChanged.RemoveListener(UpdateVisibleItems);
            OnItemSelected.RemoveListener(Controller.ItemSelected);
        }

        /// <summary>
        /// Called by the controller's Start with the type it was given. A second call throws
        /// because the data source, and with it the list contents, is bound to one type.
        /// </summary>
        public void SetSourceType(DeviceSourceType value)
        {
            type = value;

            if (DataSource != null)
            {
                throw new System.InvalidOperationException("DeviceSourceType can be set just once");
            }

            DataSource = new ScannedDevicesDataSource(type);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With a null data source the null-conditional yields null, the comparison is false,
            // and the full-size branch runs.
            if ((DataSource as ScannedDevicesDataSource)?.Data.Count > 0)
            {
                // Once at least one device is listed, the overlay shrinks to a 30-high strip
                // across the list's width. With no devices it takes the whole list's size.
                scanProgressOverlay.Width = Width;
                scanProgressOverlay.Height = 30;
                scanProgressOverlay.Layout(0.5f, 1, 0.5f, 1);
            }
            else
            {
                scanProgressOverlay.Size = Size;
                scanProgressOverlay.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            }

            // The indicator sits inside the overlay, so it has to lay out again after the
            // overlay's size changes.
            scanProgressIndicator.NeedsLayoutChildren = true;
        }
    }

    /// <summary>
    /// Drives the scan for one source type. It receives discovery, info and connection messages
    /// through Caliburn.Micro's IHandle, edits the rows in the view's data source, and tracks at
    /// most one pending connection.
    /// </summary>
    public class ScanListViewController : ViewController, IHandle<DeviceDiscoveredMessage>,
        IHandle<DeviceConnectionStatusChangedMessage>, IHandle<DeviceInfoChangedMessage>
    {
        /// <summary>
        /// Devices rejected by the source-type filter. With filtering on, devices that cannot be
        /// set as source are added here too. ShowAllDevices moves all of them into the list.
        /// </summary>
        private readonly ISet<DeviceInfo> ignoredDevices = new HashSet<DeviceInfo>();

        private DeviceSetManager deviceSetManager;
        private IAnalyticEventManager analyticEventManager;
        private ISensorAnalyticsManager sensorAnalyticsManager;
        private ScanListView view;
        private DeviceSourceType type;
        private System.TimeSpan updateVisibleItemsTimestamp;
        private UIFlashMessage flashMessage;
        /// <summary>
        /// True until ShowAllDevices is called. Analytics receives its inverse as allowUnknown.
        /// </summary>
        private bool applyDeviceFilter = true;
        /// <summary>
        /// Device chosen by the user whose connection result has not arrived yet. While it is set,
        /// new rows do not move the selection back to the current source device.
        /// </summary>
        private BaseDevice pendingConnectionDevice = null;

        /// <summary>
        /// The view is tested with Unity's object truth check, so Data is null before Start assigns
        /// the view and after the view is destroyed. The message handlers rely on this.
        /// </summary>
        public IList<DeviceInfo> Data => view ? ((ScannedDevicesDataSource)view.DataSource).Data : null;

        /// <summary>
        /// Raised with the device and Connecting when a connection starts. It is raised with null
        /// plus Connected, Failed or Canceled when that connection ends.
        /// </summary>
        public event System.Action<BaseDevice, DeviceConnectionChangeReason> OnConnectingDeviceChanged;

        protected override void Awake()
        {
            base.Awake();

            deviceSetManager = IoC.Get<DeviceSetManager>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            sensorAnalyticsManager = IoC.Get<ISensorAnalyticsManager>();
        }

        protected override void Start()
        {
            base.Start();

            view = GetComponent<ScanListView>();
            // The type must already be set through SetSourceType (otherwise its default is used).
            // The view builds its data source from it here, and any later controller SetSourceType
            // throws.
            view.SetSourceType(type);

            sensorAnalyticsManager.ScanStarted();
            deviceSetManager.DeviceAdapter.StartScan();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (flashMessage != null)
            {
                flashMessage.Hide();
            }

            // A connection still pending when the screen closes is logged as a user-cancelled
            // failure; the positional true is userCancelled. Devices removed from the set are then
            // released.
            if(pendingConnectionDevice != null)
            {
                LogDeviceConnectedByUser(pendingConnectionDevice, type, connectionSuccessful: false, allowUnknown: !applyDeviceFilter, true);

                pendingConnectionDevice = null;
                deviceSetManager.ReleaseRemovedDevices();
            }

            // StopScan is skipped once the adapter has been disposed.
            if (deviceSetManager.DeviceAdapter.State != DeviceAdapterState.Disposed)
            {
                deviceSetManager.DeviceAdapter.StopScan();
            }
        }

        public void ShowAllDevices()
        {
            // After this the filter stays off, so later discoveries of any source type are listed
            // directly.
            applyDeviceFilter = false;
            foreach (DeviceInfo info in ignoredDevices)
            {
                AddDiscoveredDeviceToList(info);
            }
            ignoredDevices.Clear();
        }

        private void Update()
        {
            // Limits refreshes of the visible rows to one per 0.5 s. For example, at 60 frames per
            // second roughly every 31st frame refreshes.
            if (Clock.SecondsSince(updateVisibleItemsTimestamp) > 0.5f)
            {
                view.UpdateVisibleItems();
                updateVisibleItemsTimestamp = Clock.Now;
            }
        }

        public void SetSourceType(DeviceSourceType value)
        {
            // Must run before Start. Once the view is fetched, the type is fixed.
            if (view != null)
                throw new System.InvalidOperationException("DeviceSourceType must be set before view is initialized");

            type = value;
        }

        private void AddDiscoveredDeviceToList(DeviceInfo info)
        {
            Data.Add(info);
            // ReloadData is needed because the row count changed. The selection is then moved to
            // the device assigned to the source type, except while a connection is pending, so the
            // user's chosen row stays highlighted.
            view.ReloadData();

            if(pendingConnectionDevice == null)
            {
                SelectSourceTypeDeviceItem();
            }
        }

        public void Handle(DeviceDiscoveredMessage message)
        {
            UpdateDiscoveredDevices(message.DeviceInfo);
        }

        public void Handle(DeviceInfoChangedMessage message)
        {
            UpdateDiscoveredDevices(message.DeviceInfo);
        }

        private void UpdateDiscoveredDevices(DeviceInfo info)
        {
            if (Data == null)
            {
                // Messages can arrive before Start or after destruction, and only the first case
                // is logged as a warning.
                if(!IsDestroyed)
                {
                    log.Warn("Got message to handle but view not ready yet");
                }

                return;
            }

            if (type == DeviceSourceType.CyclingSpeedToPower && info.SupportedAttributes.Contains(SydenorAttribute.Power))
            {
                // If the device has power support and the source type is cycling speed to power, this device
                // should be hidden from the list.
                return;
            }

            // Lookup uses DeviceInfo equality. A match is replaced in place without ReloadData, so
            // the row count stays the same.
            var index = Data.IndexOf(info);

            if (index >= 0)
            {
                Data[index] = info;
            }
            else
            {
                if (applyDeviceFilter)
                {
                    // A new device whose SupportedSourceTypes flags lack type is parked in
                    // ignoredDevices. It stays out of the list until ShowAllDevices is called.
                    if (!info.SupportedSourceTypes.HasFlag(type))
                    {
                        ignoredDevices.Add(info);
                        return;
                    }
                    else
                    {
                        // Covers a device that was ignored earlier but now reports the type.
                        ignoredDevices.Remove(info);
                    }
                }

                AddDiscoveredDeviceToList(info);
            }
        }

        /// <summary>
        /// Highlights the row of the device currently assigned to type, matching a
        /// ResistanceController through the device it wraps. Section is 0 because the data source
        /// has a single section.
        /// </summary>
        private void SelectSourceTypeDeviceItem()
        {
            var device = deviceSetManager.GetDevice(type);

            if (device != null)
            {
                int deviceRow;
                if (device is BaseDevice baseDevice)
                {
                    deviceRow = Data.IndexOf(baseDevice.DeviceInfo);
                    view.SelectItem(new ListViewPath(0, deviceRow));
                    return;
                }
                if (device is ResistanceController resistanceController)
                {
                    deviceRow = Data.IndexOf(resistanceController.Device.DeviceInfo);
                    view.SelectItem(new ListViewPath(0, deviceRow));
                    return;
                }
                log.Warn($"Unknown device {"obj"} of {device.GetType()}");
            }
        }

        /// <summary>
        /// Returns true when the device became the source. If SetSource throws ArgumentException, a
        /// warning is shown, the previous selection is restored, and false is returned. The finally
        /// block releases removed devices on both paths.
        /// </summary>
        private bool SetConnectedDeviceAsSource(BaseDevice device)
        {
            try
            {
                deviceSetManager.SetSource(type, device);

                // Assigning a cycling power source clears any CyclingSpeedToPower source.
                if (type == DeviceSourceType.CyclingPower)
                {
                    deviceSetManager.SetSource(DeviceSourceType.CyclingSpeedToPower, null);
                }
                
                return true;
            }
            catch (System.ArgumentException)
            {
                // Any earlier flash message is hidden first, so only one warning is on screen.
                if (flashMessage != null)
                {
                    flashMessage.Hide();
                }

                flashMessage = FlashMessageFactory.CreateWarning(Settings.Get("deviceAsSourceFailMessage", type.DisplayName()), FlashMessageLocation.Bottom, 6);
                flashMessage.HideButton.Hidden = true;
                flashMessage.Show();

                view.DeselectItem(new ListViewPath(0, Data.IndexOf(device.DeviceInfo)));
                SelectSourceTypeDeviceItem();

                return false;
            }
            finally
            {
                deviceSetManager.ReleaseRemovedDevices();
            }
        }

        public void ItemSelected(int section, int row)
        {
            // Called through the view's OnItemSelected. The row indexes Data directly, which has a
            // single section.
            sensorAnalyticsManager.ConnectionStarted();

            // Single selection, so the chosen row replaces any earlier highlight.
            view.AllowsMultipleSelection = false;
            view.SelectItem(new ListViewPath(section, row));

            BaseDevice device = deviceSetManager.DeviceAdapter.CreateDevice(Data[row]);
            
            // An already connected device is assigned straight away, without becoming pending or
            // raising OnConnectingDeviceChanged.
            if(device.ConnectionStatus == DeviceConnectionStatus.Connected)
            {
                // Device is already connected, i.e. we are connecting to the same device multiple times
                SetConnectedDeviceAsSource(device);
                return;
            }

            // From here the result arrives as a DeviceConnectionStatusChangedMessage for this same
            // instance, or the connection ends through CancelConnectingToDevice or OnDestroy.
            pendingConnectionDevice = device;
            OnConnectingDeviceChanged?.Invoke(pendingConnectionDevice, DeviceConnectionChangeReason.Connecting);
        }

        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            if (Data == null || message.Device == null)
            {
                return;
            }

            BaseDevice device = message.Device;

            // Ignore the message if we are not currently waiting for a connection callback and if it is not from
            // the pending connection device
            if (device != pendingConnectionDevice)
            {
                return;
            }

            if(message.Device.ConnectionStatus == DeviceConnectionStatus.Disconnected)
            {
                // The onConnect callback is called before OnDeviceConnectionStatusChanged was called. Ignore
                // all messages where deviceHandler.IsConnected is false.
                // 
                // This can happen if we try to connect a device from the scan list, go to the device detail/bike info
                // or settings page and go back to the scan list. In that case, we would get a new callback about
                // the disconnected device (when this handle method is called).
                return;
            }

            // Starts as the scanned type and is widened below only when the device became the
            // source.
            DeviceSourceType assignedSourceTypes = this.type;
            bool setAsSourceSuccesfull = false;
            bool outOfChannels = false;

            // Any status other than Connected, Failed or TimedOut skips both branches. It still
            // reaches the logging below and clears the pending device.
            switch(pendingConnectionDevice.ConnectionStatus)
            {
                case DeviceConnectionStatus.Connected:
                    setAsSourceSuccesfull = SetConnectedDeviceAsSource(pendingConnectionDevice);
                    if(!setAsSourceSuccesfull)
                    {
                        // With filtering on, a device that cannot be the source moves from the
                        // list to ignoredDevices, where ShowAllDevices can bring it back.
                        if (applyDeviceFilter)
                        {
                            ignoredDevices.Add(device.DeviceInfo);
                            Data.Remove(device.DeviceInfo);
                            view.ReloadData();
                        }
                    }
                    else
                    {
                        // Get assigned source types after setting new source to not lose information about old source types if device was already assigned
                        assignedSourceTypes |= deviceSetManager.DeviceSet.GetSourceTypesDeviceIsAssignedTo(device);
                    }
                    break;
                case DeviceConnectionStatus.Failed:
                case DeviceConnectionStatus.TimedOut:
                    deviceSetManager.ReleaseRemovedDevices();

                    if (flashMessage != null)
                    {
                        flashMessage.Hide();
                    }
                    // Only BLE devices report running out of channels. That picks the
                    // channel-limit message instead of the generic failure text.
                    outOfChannels = pendingConnectionDevice is BleDevice bleDeviceRef ? bleDeviceRef.OutOfChannelConnectFail : false;

                    flashMessage = FlashMessageFactory.CreateWarning(outOfChannels ? Other.Get("deviceMaxChannelsLimit") : Other.Get("deviceConnectionFailMessage"), FlashMessageLocation.Bottom, 6);
                    flashMessage.HideButton.Hidden = true;
                    flashMessage.Show();

                    // Deselects the failed row and highlights the current source device again.
                    view.DeselectItem(new ListViewPath(0, Data.IndexOf(pendingConnectionDevice.DeviceInfo)));
                    SelectSourceTypeDeviceItem();
                    break;
            }

            LogDeviceConnectedByUser(device, assignedSourceTypes, setAsSourceSuccesfull, allowUnknown: !applyDeviceFilter, userCancelled: false, outOfChannels);
            // The reason comes from the device's status at this point: Connected gives Connected,
            // and anything else gives Failed.
            OnConnectingDeviceChanged?.Invoke(null, pendingConnectionDevice.ConnectionStatus == DeviceConnectionStatus.Connected ? DeviceConnectionChangeReason.Connected : DeviceConnectionChangeReason.Failed);
            pendingConnectionDevice = null;
        }

        public void CancelConnectingToDevice()
        {
            if(pendingConnectionDevice == null)
            {
                return;
            }

            // Captured first because the pending field is cleared before the row is deselected.
            // Clearing it also makes Handle ignore any late status message for this device.
            var info = pendingConnectionDevice.DeviceInfo;
            LogDeviceConnectedByUser(pendingConnectionDevice, type, connectionSuccessful: false, allowUnknown: !applyDeviceFilter, userCancelled: true, outOfChannels: false);
            pendingConnectionDevice = null;

            view.DeselectItem(new ListViewPath(0, Data.IndexOf(info)));
            SelectSourceTypeDeviceItem();

            deviceSetManager.ReleaseRemovedDevices();

            OnConnectingDeviceChanged?.Invoke(null, DeviceConnectionChangeReason.Canceled);
        }

        /// <summary>
        /// Sends a connection or connection-failed sensor event and a scan event with the current
        /// list. Then, for every device that is not a simulator, it sends a DeviceConnectedByUser
        /// event. Each is started through AsyncCall.
        /// </summary>
        public void LogDeviceConnectedByUser(BaseDevice device, DeviceSourceType sourceType, bool connectionSuccessful, bool allowUnknown, bool userCancelled, bool outOfChannels = false)
        {
            if(connectionSuccessful)
            {
                sensorAnalyticsManager.CreateAndSendSensorConnectionAsync(sourceType, device.DeviceInfo.Interface, device.Name).AsyncCall();
            }
            else
            {
                sensorAnalyticsManager.CreateAndSendSensorConnectionFailedAsync(sourceType, device.DeviceInfo.Interface, device.Name, userCancelled).AsyncCall();
            }

            sensorAnalyticsManager.CreateAndSendSensorScanAsync(Data, deviceSetManager.DeviceAdapter.Interfaces).AsyncCall();

            if (device.DeviceInfo.Interface == ConnectionInterface.Simulator)
            {
                // Log these events only for external devices
                return;
            }

            new DeviceConnectedByUserAnalytics(analyticEventManager)
                .WithDevice(device)
                .WithConnectionSuccessful(connectionSuccessful)
                .WithSystemOutOfChannels(outOfChannels)
                .WithAssignedToSourceType(sourceType)
                .WithAllowUnknownDevices(allowUnknown)
                .WithUserCancelled(userCancelled)
                .SendAsync()
                .AsyncCall();
        }
    }
}
