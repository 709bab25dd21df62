/*
 * Feeds the live-values view on the same object at most twice a second from Update. Each refresh
 * updates the connect overlay, units and power mode, then pushes every attribute's current value.
 * Values come from a RealRider using the current user, from any other SydenorRider, or from the
 * device set manager when no rider is assigned. Settings messages switch between the FTP and W/kg
 * displays, and scale messages rescale the view. Awake resolves the managers before Start locates
 * the view and runs the first updates.
 */
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Extensions;
using System;

namespace Sydenor.UI.Common.CurrentValues
{
    public class CurrentValuesViewController : ViewController,
        IHandle<UserSettingsChangedMessage>,
        IHandle<UIScaleChangedMessage>
    {
        /// <summary>
        /// Copied from remote settings and used to choose between the Ftp and WKG attribute on each
        /// refresh.
        /// </summary>
        private PowerUnit powerDisplayMode;
        private Backend.DeviceSet.DeviceSetManager deviceSetManager;
        private IUserManager userManager;

        private CurrentValuesViewBase view;

        public SydenorRider SydenorRider { get; set; }
        public bool SpectatorMode { get; set; }

        /// <summary>
        /// Time of the last refresh, compared against Clock in Update to throttle updates.
        /// </summary>
        private TimeSpan updateValueTimestamp;

        protected override void Awake()
        {
            base.Awake();

            deviceSetManager = IoC.Get<Backend.DeviceSet.DeviceSetManager>();
            userManager = IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            base.Start();

            view = GetComponent<CurrentValuesViewBase>();
            // Settings are applied before UpdateState so the first SetPowerUnit call uses the
            // user's power mode.
            UpdateUserSettings(userManager.GetRemoteSettings());
            UpdateState();
            UpdateScale();
        }

        protected void Update()
        {
            // Throttles refreshes to once per half second instead of every frame.
            if (Clock.SecondsSince(updateValueTimestamp) > 0.5f)
            {
                UpdateState();
                UpdateValue(UiSydenorAttribute.Power);
                UpdateValue(UiSydenorAttribute.PowerZone);
                UpdateValue(UiSydenorAttribute.Speed);
                UpdateValue(UiSydenorAttribute.Cadence);
                UpdateValue(UiSydenorAttribute.HeartRate);
                UpdateValue(UiSydenorAttribute.HeartRateZone);
                UpdateValue(UiSydenorAttribute.Distance);

                // Only one of Ftp and WKG is sent because CurrentValuesView shows both on the same
                // label.
                if (powerDisplayMode == PowerUnit.Ftp)
                {
                    UpdateValue(UiSydenorAttribute.Ftp);
                }
                else
                {
                    UpdateValue(UiSydenorAttribute.WKG);
                }

                // The timestamp is taken after all updates, so the next refresh waits a full half
                // second from this point.
                updateValueTimestamp = Clock.Now;
            }
        }

        protected void UpdateUserSettings(UserSettingsDataRemote settingsData)
        {
            powerDisplayMode = settingsData.PowerUnit;
        }

        void UpdateState()
        {
            // No BikeDeviceSet counts the same as no power source, so the overlay shows;
            // spectators never see it.
            var showConnect = !SpectatorMode && deviceSetManager.BikeDeviceSet?.PowerSource == null;
            view.ShowConnectButton(showConnect);
            view.SetUnits(userManager.GetUser().UnitSystem);

            if (view is CurrentValuesView currentValuesView)
            {
                currentValuesView.SetPowerUnit(powerDisplayMode);
            }
        }

        private void UpdateValue(UiSydenorAttribute attribute)
        {
            // Distance is sent only for a RealRider, with support true; neither view here
            // registers a Distance label, so the view drops it.
            if (attribute == UiSydenorAttribute.Distance)
            {
                if (SydenorRider is RealRider realRider)
                {
                    view.UpdateValue(attribute, realRider.Distance, true);
                }
                return;
            }

            double value;
            bool support;

            // A RealRider is given the current user for its values, any other rider is not, and
            // with no rider the device set manager supplies the values.
            if (SydenorRider is RealRider riderReal)
            {
                value = riderReal.GetCurrentValue(attribute, userManager.GetUser(), out support);
            }
            else if (SydenorRider != null)
            {
                value = SydenorRider.GetCurrentValue(attribute, out support);
            }
            else
            {
                value = deviceSetManager.GetCurrentValue(attribute, userManager.GetUser(), out support);
            }

            view.UpdateValue(attribute, value, support);
        }

        private void UpdateScale()
        {
            // Inside a TrainingScreenBase the scale stays at 1; elsewhere the user's local UIScale
            // is applied.
            float scale = GetComponentInParent<TrainingScreenBase>() == null ? userManager.GetLocalSettings().UIScale : 1f;
            view.SetScaleXY(scale);
        }

        public void Handle(UserSettingsChangedMessage message)
        {
            // Only the stored mode changes here; the view picks it up at the next throttled
            // refresh through UpdateState.
            UpdateUserSettings(message.Data);
        }

        public void Handle(UIScaleChangedMessage message)
        {
            UpdateScale();
        }
    }
}
