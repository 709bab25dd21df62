/*
 * Runs the automatic device scan screen. When the device adapter is on, it creates an
 * AutoscanController whose completion callback decides the next screen; otherwise it treats the
 * scan as finished at once. Each frame it copies the scan progress onto the AutoscanScreen. On
 * completion it closes the screen and either runs StartTrainingAction or pushes the paired-devices
 * screen. StartTrainingAction and CallerActionType must be set before Start runs, because Start
 * and the completion path read them.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dialog;
using PeldaRia.Utils;

namespace Sydenor.UI.Device
{
    public class AutoscanScreenController : AppScreenController
    {
        public Action StartTrainingAction { get; set; }
        public AutoscanStartFromType CallerActionType { get; set; } = AutoscanStartFromType.StartTraining;

        private AutoscanScreen screen;
        
        private AutoscanController scanController;

        private DeviceSetManager deviceSetManager;
        private UserData userData;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("auto_scan");
            deviceSetManager = IoC.Get<DeviceSetManager>();
            userData = IoC.Get<IUserManager>().GetUser();
            
            AddComponent<DeviceAdapterStatusController>();
        }

        protected override void Start()
        {
            base.Start();

            screen = GetComponent<AutoscanScreen>();
            // Closing the screen cancels a running scan; scanController is null when the adapter
            // was off, so nothing is cancelled then.
            screen.CloseAction = () => { scanController?.Cancel(); };

            if (deviceSetManager.DeviceAdapter.State == DeviceAdapterState.On) {
                scanController = new AutoscanController(AutoscanCompleted, CallerActionType);
            } else {
                // With the adapter off no scan runs, so the completion path is taken straight from
                // Start; screen has already been set, which the close inside that path needs.
                AutoscanCompleted();
            }
        }

        protected void Update()
        {
            if (scanController != null) {
                screen.SetProgress(scanController.Progress);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            scanController?.Dispose();
        }

        private void StartTraining() {
            screen.Close();
            StartTrainingAction();
        }

        private void AutoscanCompleted()
        {
            // Training is allowed when segmentation is not done yet, or when the ride tutorial is
            // completed; a user with segmentation done but the tutorial unfinished goes to paired
            // devices.
            var shouldStartTraining = !userData.SegmentationDone || userData.RideTutorialCompleted;

            // Training also needs a power source and a resistance controller on the bike device
            // set, plus a caller-provided action; if any one is missing, the paired-devices screen
            // is shown instead.
            if (shouldStartTraining && deviceSetManager.BikeDeviceSet?.PowerSource != null
                                   && deviceSetManager.BikeDeviceSet?.ResistanceController != null
                                   && StartTrainingAction != null) 
            {
                StartTraining();
            }
            else
            {
                NavigatePairedDevicesScreen();
            }
        }

        public override void OnClose() {
            base.OnClose();
            deviceSetManager.UpdateCrashReports();
        }

        private void NavigatePairedDevicesScreen() {
            screen.Close();

            ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp, firstRide: false));
        }
    }
}
