/*
 * Drives the paired-devices screen. Views registered per DeviceSourceType are refreshed about
 * twice a second from DeviceSetManager with each paired device's name, connection state, signal
 * strength and current sample value in the user's unit system. The change button sends most types
 * to a scan screen. Speed-to-power first goes through classic trainer selection, and it is refused
 * with a warning while a power device is paired. The trainer and tire-size labels are refreshed
 * each time the screen appears rather than in the periodic pass.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Device.ClassicTrainers;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.Device.TireSize;
using Sydenor.UI.Factories;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Device {
    public class PairedDevicesScreenController : AppScreenController {
        /// <summary>
        /// Filled by AddView, where Dictionary.Add throws if a type is registered twice. Types with
        /// no view are skipped by every update.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, DeviceSourceViewBase> deviceSourceViews = new();
        private DeviceSetManager deviceSetManager;
        private UnitSystem userUnitSystem;

        /// <summary>
        /// Time of the last refresh pass, used by Update to throttle polling.
        /// </summary>
        private TimeSpan updateTimestamp;
        /// <summary>
        /// Warning about a paired power device; it stays non-null from ShowFlashMessage until
        /// DismissFlashMessage clears it.
        /// </summary>
        private UIFlashMessage flashMessage;

        protected override void Awake() {
            base.Awake();

            SetCrashHandlerScreenName("paired_devices");

            deviceSetManager = IoC.Get<DeviceSetManager>();
            var user = IoC.Get<IUserManager>().GetUser();
            // Read once in Awake, so a unit change made while this controller exists is not
            // reflected.
            userUnitSystem = user.UnitSystem;

            AddComponent<DeviceAdapterStatusController>();
        }

        public override void OnAppear(bool pushed) {
            base.OnAppear(pushed);

            // The trainer and tire size are not part of the periodic refresh, so they are set here
            // on each appearance.
            UpdateTrainer();
        }

        protected void Update() {
            // One refresh pass runs per half second rather than every frame.
            if (PeldaRia.Utils.Clocks.Clock.SecondsSince(updateTimestamp) > 0.5) {
                Update(DeviceSourceType.CyclingCadence);
                Update(DeviceSourceType.CyclingPower);
                Update(DeviceSourceType.CyclingSpeedToPower);
                Update(DeviceSourceType.HeartRate);
                Update(DeviceSourceType.CyclingControllable);

                updateTimestamp = PeldaRia.Utils.Clocks.Clock.Now;
            }
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            if (flashMessage != null) {
                flashMessage.Hide();
            }
        }

        public void AddView(DeviceSourceType type, DeviceSourceViewBase view) {
            deviceSourceViews.Add(type, view);
        }

        /// <summary>
        /// Speed-to-power goes to trainer selection, the other listed types open the scanner for
        /// that type, and unlisted types do nothing.
        /// </summary>
        public void ChangeButtonAction(DeviceSourceType type) {
            switch (type) {
                case DeviceSourceType.CyclingCadence:
                    ShowScanScreen(type);
                    break;

                case DeviceSourceType.CyclingPower:
                    ShowScanScreen(type);
                    break;

                case DeviceSourceType.HeartRate:
                    ShowScanScreen(type);
                    break;

                case DeviceSourceType.CyclingControllable:
                    ShowScanScreen(type);
                    break;

                case DeviceSourceType.CyclingSpeedToPower:
                    ShowClassicTrainerSelectionScreen();
                    break;
            }
        }

        public void StartFirstRide() {
            // Inactive children are searched too; if no dashboard is found, nothing happens.
            var dashboardScreen = ScreensController.GetComponentInChildren<DashboardScreenController>(true);

            if (dashboardScreen != null) {
                dashboardScreen.StartTrainingTutorial().AsyncCall();
            }
        }

        public override void OnClose() {
            base.OnClose();

            deviceSetManager.UpdateCrashReports();
        }

        /// <summary>
        /// Refreshes one row. It is skipped when no view is registered and cleared when no device
        /// is paired. Otherwise it shows common device info plus the value of the type's required
        /// attribute.
        /// </summary>
        private void Update(DeviceSourceType type) {
            if (!deviceSourceViews.ContainsKey(type)) {
                return;
            }

            var uiAttribute = type.RequiredAttribute();
            var view = deviceSourceViews[type];

            var device = deviceSetManager.GetDevice(type);
            if (device == null) {
                // Once no power device is paired, the speed-to-power warning is dismissed.
                if (type == DeviceSourceType.CyclingPower) {
                    DismissFlashMessage();
                }

                view.Clear();
                return;
            }

            UpdateBaseDeviceCommonInfo(view, device);

            // Devices that are not sample sources get common info only; their value and unit
            // labels are left as they were.
            if (device is ISampleSource sampleSource) {
                var sample = sampleSource.CurrentValue(uiAttribute);
                if (sample == null) {
                    // With no sample yet, value and unit are cleared. An invalid sample shows N/A,
                    // with the unit still formatted.
                    view.SetValueUnits(null, null);
                    return;
                }

                bool validSample = sample.IsValid();
                if (!validSample) {
                    view.SetValueUnits("N/A", uiAttribute.ToUiAttribute().FormatAttributeUnit(userUnitSystem));
                    return;
                }

                view.SetValueUnits(uiAttribute.ToUiAttribute().FormatAttributeParts(sample.Value, userUnitSystem));
            }
        }

        private void ShowScanScreen(DeviceSourceType type) {
            var screen = ScanDevicesScreenBase.CreateScreen(type);

            ScreensController.Push(screen);
        }

        private void ShowClassicTrainerSelectionScreen() {
            // A paired power device blocks speed-to-power: a warning is shown and no screen is
            // pushed.
            if (deviceSetManager.GetDevice(DeviceSourceType.CyclingPower) != null) {
                ShowFlashMessage();
                return;
            }

            // With no speed-to-power device yet, trainer selection runs first and the scanner
            // opens only through its success callback. Otherwise the scanner opens directly.
            if (deviceSetManager.GetDevice(DeviceSourceType.CyclingSpeedToPower) == null) {
                ScreensHelper.ShowClassicTrainerSelectionScreen(deviceSetManager, ScreensController, () => ShowScanScreen(DeviceSourceType.CyclingSpeedToPower));
            }
            else {
                ShowScanScreen(DeviceSourceType.CyclingSpeedToPower);
            }
        }

        private static void UpdateBaseDeviceCommonInfo(DeviceSourceViewBase view, AbstractDevice device) {
            view.SetName(device.Name);
            view.SetConnectionStatus(device.ConnectionStatus);
            view.SetSignalStrength(device.SignalStrength);
            view.SetConnectButton(I18n.Settings.Get("devicesChangeButton"));
        }

        private void UpdateTrainer() {
            if (!deviceSourceViews.ContainsKey(DeviceSourceType.CyclingSpeedToPower)) {
                return;
            }

            // Null when no speed-to-power device is paired or the device is not a
            // SpeedToPowerDevice. The tire size is null when there is no bike device set.
            var speed2power = deviceSetManager.GetDevice(DeviceSourceType.CyclingSpeedToPower) as SpeedToPowerDevice;

            var classicTrainer = speed2power?.ClassicTrainer;

            deviceSourceViews[DeviceSourceType.CyclingSpeedToPower]
                .SetTrainerData(classicTrainer, deviceSetManager.BikeDeviceSet?.TireSize);
        }

        private void ShowFlashMessage() {
            // Only one warning exists at a time. Further taps create nothing new until
            // DismissFlashMessage clears the field.
            if (flashMessage != null) {
                return;
            }

            flashMessage = FlashMessageFactory.CreateWarning(
                I18n.Settings.Get("deviceChangeSpeedDeviceFailPowerDeviceConnectedMessage"),
                FlashMessageLocation.Bottom, 6f);

            flashMessage.Show();
        }

        /// <summary>
        /// Hides and forgets the warning so that a later ShowFlashMessage can create a fresh one.
        /// </summary>
        private void DismissFlashMessage() {
            if (flashMessage != null) {
                flashMessage.Hide();
                flashMessage = null;
            }
        }
    }
}
