/*
 * Drives the device debug screen. SetDevice supplies the device before Start, Start builds a
 * ResistanceController for it, and Update shows name, status, cadence and power while resending
 * the target at most once a second. The target is either a power in watts or a slope passed with a
 * rider physics model built from the user's weight. AddPower and AddSlope change the value and
 * switch the mode.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    public class DebugScreenController : AppScreenController
    {
        private DebugScreen screen;
        private BaseDevice device;
        private ResistanceController resistanceController;
        /// <summary>
        /// Initial targets are 100 W in power mode and a flat slope of 0, where slope is stored as
        /// a fraction and 0.01 means 1%.
        /// </summary>
        private int targetPower = 100;
        private double targetSlope = 0;
        private bool powerMode = true;
        private float resistanceSetAttemptTimestamp;
        private RiderPhysics physicalModel;

        protected override void Awake()
        {
            base.Awake();

            var userData = IoC.Get<IUserManager>().GetUser();
            physicalModel = new RiderPhysics(userData.Weight, BikePhysicalModelProperties.DefaultRoad);
            SetCrashHandlerScreenName("device_debug");
        }

        protected override void Start()
        {
            base.Start();

            screen = GetComponent<DebugScreen>();

            if (device == null || !device.IsConnected)
            {
                log.Warn("Device not set or not connected, exiting Debug screen");
                screen.Close();
                return;
            }

            resistanceController = new ResistanceController(device);
            // If this first request is refused, the timestamp stays at 0, so Update retries once
            // Time.time passes one second.
            if (resistanceController.SetTargetPower(targetPower))
            {
                resistanceSetAttemptTimestamp = UnityEngine.Time.time;
            }
            // The heading says custom when AppConfig.BleBikeControllablePriorities is set and
            // default when it is null or empty; the GUIDs follow, one per line.
            screen.SetPriorities($"Bike Controllable priorities ({(string.IsNullOrEmpty(AppConfig.BleBikeControllablePriorities) ? "default" : "custom")}):\n"+
                               string.Join("\n", BleApiPriorities.BikeControllablePriorities.Select(guid => guid.ToLogString())));
        }

        protected void Update()
        {
            var output = $"{device?.Name}\n" +
                         $"Status: {device?.ConnectionStatus}\n" +
                         $"Supported: {device?.SupportedCommands}\n";

            var bleDevice = device as BleDevice;
            // Only BLE devices are checked; for any other device this line is left out.
            if (bleDevice?.RequiresStartTrainingSession() ?? false)
            {
                output += "Requires training session start\n";
            }
            
            output += $"Cadence: {device?.CurrentValue(SydenorAttribute.Cadence)?.Value}";
            
            screen.SetDeviceInfo(output);

            screen.SetCurrentPower($"{device?.CurrentValue(SydenorAttribute.Power)?.Value} W");
            screen.SetTargetPower($"{targetPower} W");
            // The slope is shown as a percentage with one optional decimal: 0.015 becomes 1.5% and
            // 0 becomes 0%.
            screen.SetTargetSlope($"{targetSlope * 100d:#0.#}%");

            // Sends only the current mode's target, and only once more than a second has passed
            // since the last send.
            if (resistanceController != null && UnityEngine.Time.time - resistanceSetAttemptTimestamp > 1)
            {
                if (powerMode)
                {
                    resistanceController.SetTargetPower(targetPower);
                }
                else
                {
                    resistanceController.SetTargetSlope(physicalModel, targetSlope);
                }
                resistanceSetAttemptTimestamp = UnityEngine.Time.time;
            }
        }

        public void SetDevice(BaseDevice baseDevice)
        {
            if (device != null)
                throw new InvalidOperationException("Device can be set just once");

            device = baseDevice ?? throw new ArgumentException("Device cannot be null");
        }

        public void AddPower(int increment)
        {
            targetPower += increment;
            // Changing a target also switches the mode, so the next periodic send uses the kind of
            // target just changed.
            powerMode = true;
        }

        public void AddSlope(double increment)
        {
            targetSlope += increment;
            powerMode = false;
        }
    }
}
