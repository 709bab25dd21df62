/*
 * Logic behind the scan screen for one DeviceSourceType. It takes the list and selected-device
 * controllers from the screen and shows the connecting indicator while a device is pending. It
 * toggles the continue button from the selected device's connection state and handles
 * disconnecting and navigation to calibration, trainer selection and debug screens. An analytics
 * record is seeded in SetSourceType with the original device, counts failed connection attempts
 * during the session, and is completed and sent in OnClose.
 */
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.ClassicTrainers;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using System;
using System.Linq;

namespace Sydenor.UI.Device {
    public class ScanDevicesScreenController : AppScreenController {
        private DeviceSourceType type;

        private DeviceSetManager deviceSetManager;
        private ScanDevicesScreenBase scanScreen;

        private UIFlashMessage flashMessage;
        private TrainingManager trainingManager;

        public ScanListViewController ScanListViewController { get; set; }
        public SelectedDeviceViewController SelectedDeviceViewController { get; set; }
        /// <summary>
        /// Collects one scan session's data; fields are added over the screen's lifetime and sent
        /// once on close.
        /// </summary>
        private IScanDeviceAnalytics analyticsData;

        protected override void Awake() {
            base.Awake();

            SetCrashHandlerScreenName("scan_devices");

            deviceSetManager = IoC.Get<DeviceSetManager>();
            trainingManager = IoC.Get<TrainingManager>();

            AddComponent<DeviceAdapterStatusController>();
            
            analyticsData = new ScanDeviceAnalytics(IoC.Get<IAnalyticEventManager>(), IoC.Get<IClock>());
        }

        protected override void Start() {
            base.Start();

            scanScreen = GetScreen<ScanDevicesScreenBase>();

            // Both controller properties must be assigned by the screen before Start, or these
            // subscriptions fail.
            ScanListViewController.OnConnectingDeviceChanged += ScanListViewController_OnConnectingDeviceChanged;

            SelectedDeviceViewController.OnDisplayAllSensorsClick += SelectedDeviceViewController_OnDisplayAllSensorsClick;
        }

        private void Update() {
            // Polled every frame, so the continue button shows only while the selected device
            // reports a connection.
            scanScreen.ShowContinueButton(SelectedDeviceViewController.DeviceConnected());
        }

        public override void OnClose() {
            base.OnClose();

            var abstractDevice = deviceSetManager.GetDevice(type);
            // Records the source types the final device is assigned to, or None when nothing is
            // paired for this type.
            var previousType = abstractDevice == null ? DeviceSourceType.None : deviceSetManager.DeviceSet.GetSourceTypesDeviceIsAssignedTo(abstractDevice);
            analyticsData.WithAvailableDevices(ScanListViewController.Data.ToList()).WithFinalDevice(abstractDevice, previousType).WithTimeSpent();
            analyticsData.SendAsync().AsyncCall();

            deviceSetManager.UpdateCrashReports();
        }

        public void CancelConnectingToDevice() {
            scanScreen.ShowConnectingProgress(false);

            ScanListViewController.CancelConnectingToDevice();
        }

        public void SetSourceType(DeviceSourceType value) {
            type = value;

            // The type is passed to both child controllers, and the device paired at this moment
            // becomes the session's original device for analytics.
            ScanListViewController.SetSourceType(type);
            SelectedDeviceViewController.SetSourceType(type);
            
            analyticsData.WithSourceAndInterface(value, deviceSetManager.DeviceAdapter.Interfaces)
                .WithOriginalDevice(deviceSetManager.GetDevice(type));
        }

        public void NavigateToCalibrationScreen(BaseDevice device) {
            var screen = UIRect.Create<CalibrationScreen>();
            screen.Controller.SetDevice(device);

            ScreensController.Push(screen);
        }

        public void NavigateToTrainerSelectionScreen(Action finalSuccessAction) {
            ScreensHelper.ShowClassicTrainerSelectionScreen(deviceSetManager, ScreensController, finalSuccessAction);
        }

        public void NavigateToDebugScreen(BaseDevice device) {
            var screen = UIRect.Create<DebugScreen>();
            screen.Controller.SetDevice(device);

            ScreensController.Push(screen);
        }

        public void TryDisconnectDevice() {
            // Looks for a race training whose online race is limited to smart trainers; while one
            // exists, a controllable trainer cannot be removed.
            var training = trainingManager.GetTraining<RaceTraining>(t => t.OnlineRace.SmartTrainersOnly);

            if (training != null && type == DeviceSourceType.CyclingControllable) {
                // Any previous warning is hidden before the new one replaces it.
                if (flashMessage != null) {
                    flashMessage.Hide();
                }

                flashMessage = FlashMessageFactory.CreateWarning(
                    I18n.Training.Get("onlineRaceTrainerCanNotBeDisconnectedWarn"), FlashMessageLocation.Bottom,
                    6.0f);
                flashMessage.Show();
            } else {
                // A successful disconnect also closes the scan screen.
                SelectedDeviceViewController.RemoveDevice();
                scanScreen.Close();
            }
        }

        private void SelectedDeviceViewController_OnDisplayAllSensorsClick() {
            ScanListViewController.ShowAllDevices();
            scanScreen.UpdateNavigation();
        }

        private void ScanListViewController_OnConnectingDeviceChanged(BaseDevice pendingDevice,
            DeviceConnectionChangeReason reason) {

            // Each failed connection adds one attempt to the analytics count.
            if (reason == DeviceConnectionChangeReason.Failed) {
                analyticsData.WithFailedAttempts(1);
            }
            
            // A non-null pending device means a connection is in progress, and null hides the
            // indicator.
            scanScreen.ShowConnectingProgress(pendingDevice != null);
            SelectedDeviceViewController.SetPendingConnectionDevice(pendingDevice);
        }
    }
}
