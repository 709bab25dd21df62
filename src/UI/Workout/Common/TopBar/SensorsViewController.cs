/*
 * Polls device, user and network state every half second and pushes the results into the sibling
 * SensorsView. It also opens the paired-devices screen when the view's button is clicked. In
 * Awake, the services come from the Caliburn.Micro IoC container and the ScreensController comes
 * from the scene. Polling starts in OnEnable and stops in OnDisable and OnDestroy. Start runs one
 * update straight away and forces a layout, so the icons are correct before the first tick.
 */
using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using UnityEngine;
using Component = UnityEngine.Component;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class SensorsViewController : ViewController
    {
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(0.5);
        
        private DeviceSetManager deviceSetManager;
        private IUserManager userManager;
        private INetworkCheckingManager networkCheckingManager;
        
        private ScreensController screensController;
        
        private SensorsView view;
        
        protected override void Awake()
        {
            base.Awake();

            screensController = FindObjectOfType<ScreensController>();

            deviceSetManager = Caliburn.Micro.IoC.Get<DeviceSetManager>();
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
            networkCheckingManager = Caliburn.Micro.IoC.Get<INetworkCheckingManager>();
            
            view = GetComponent<SensorsView>();
        }
        
        private void OnEnable()
        {
            float updateInterval = (float) UpdateInterval.TotalSeconds;
            // InvokeRepeating finds the method by its string name, so renaming UpdateValues
            // silently stops the updates. The first call comes one interval after the component is
            // enabled.
            InvokeRepeating("UpdateValues", updateInterval, updateInterval);
        }

        protected override void Start()
        {
            base.Start();

            UpdateValues();
            
            view.NeedsLayoutChildren = true;
            view.LayoutChildrenIfNeeded();
        }

        private void OnDisable()
        {
            CancelInvoke("UpdateValues");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            CancelInvoke("UpdateValues");
        }

        private void UpdateValues()
        {
            // Each tick reports the network state, the trainer state and all three sensor states.
            // The view skips any state that has not changed.
            view.UpdateNetworkConnection(networkCheckingManager.CurrentStatus.IsNetworkConnected);
            view.UpdateTrainerReady(deviceSetManager.BikeDeviceSet.ReadyForTraining);
            
            UpdateAttributeValue(UiSydenorAttribute.Power);
            UpdateAttributeValue(UiSydenorAttribute.Cadence);
            UpdateAttributeValue(UiSydenorAttribute.HeartRate);
        }

        private void UpdateAttributeValue(UiSydenorAttribute attribute)
        {
            // connected comes back through the out parameter. A NaN value with connected set to
            // true is shown as connected without a reading.
            double currentValue = deviceSetManager.GetCurrentValue(attribute, userManager.GetUser(), out bool connected);
            view.UpdateSensorIcon(attribute, connected, currentValue);
        }

        public void GoToSensorsScreen()
        {
            // Pushes a new paired-devices screen on top of the current screen stack.
            UIScreen sensorsScreen = PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp, false);
            screensController.Push(sensorsScreen);
        }
    }
}
