/*
 * Runs the automatic-connection flow for the screen on the same object. On Start it creates an
 * onboarding AutoscanController and shows the connecting view. When the scan completes it checks
 * for a cycling power source and shows either the connected view with that source's name or, after
 * clearing the source, the error view. SkipSelectManually, StartRide and Close handle the screen's
 * buttons. Skipping, closing and destruction cancel a scan that is still running.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard;
using Sydenor.Utils;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionScreenController : AppScreenController
    {
        private DeviceSetManager deviceSetManager;
        private DeviceAutomaticConnectionScreenBase screen;
        private AutoscanController autoscanController;

        protected override void Awake()
        {
            base.Awake();

            // The screen component lives on the same GameObject, which added this controller in
            // its own Awake.
            screen = GetComponent<DeviceAutomaticConnectionScreenBase>();

            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();

            Connect();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Cancels a scan still running when this object is destroyed.
            CancelAndDisposeAutoscan();
        }

        /// <summary>
        /// Cancels the scan, clears the cycling power source, closes this screen, then pushes the
        /// paired devices screen for manual selection.
        /// </summary>
        public void SkipSelectManually()
        {
            CancelAndDisposeAutoscan();
            RemoveDevice();
            screen.Close();
            var pairedDevicesScreen = PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp, true);
            ScreensController.Push(pairedDevicesScreen);
        }

        public void StartRide()
        {
            screen.Close();
            // Searches inactive children too; if no dashboard is found the screen only closes.
            var dashboardScreen = ScreensController.GetComponentInChildren<DashboardScreenController>(true);
            if (dashboardScreen != null)
            {
                dashboardScreen.StartTrainingTutorial().AsyncCall();
            }
        }

        public void Close()
        {
            CancelAndDisposeAutoscan();
            screen.Close();
        }

        private void CancelAndDisposeAutoscan()
        {
            // Cancels only while the scan controller exists and is not disposed; the field is
            // never cleared, so later calls repeat this check.
            if (autoscanController != null && !autoscanController.Disposed)
            {
                autoscanController.Cancel();
            }
        }

        private void Connect()
        {
            autoscanController = new AutoscanController(AutoscanCompleted, AutoscanStartFromType.Onboarding);
            screen.ShowConnectingView();
        }

        private void AutoscanCompleted()
        {
            // The scan counts as successful only if the device set now holds a cycling power
            // source.
            var device = deviceSetManager.DeviceSet.GetSource(DeviceSourceType.CyclingPower);
            if (device != null)
            {
                screen.ShowConnectedView(device.Name);
            }
            else
            {
                RemoveDevice();
                screen.ShowErrorView();
            }
        }

        private void RemoveDevice()
        {
            // Clears the source, then releases the devices that removal left behind.
            deviceSetManager.SetSource(DeviceSourceType.CyclingPower, null);
            deviceSetManager.ReleaseRemovedDevices();
        }
    }
}
