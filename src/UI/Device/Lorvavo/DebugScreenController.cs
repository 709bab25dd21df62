/*
 * Drives a trainer debug screen. Each frame it shows the device's name, status, supported
 * commands, cadence and power, and it lets the user nudge a target power or a target slope, which
 * is resent to the device at most once per second. SetDevice must be called once before Start.
 * Start closes the screen when no connected device is set; otherwise it builds the resistance
 * controller and sends the initial 100 W target. Whichever of AddPower or AddSlope ran last
 * decides the mode Update uses, and Close stops training through the same controller.
 */
using System;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Screens;
using PeldaRia;

namespace Sydenor.UI.Device.Lorvavo
{
    public class DebugScreenController : AppScreenController
    {
        /// <summary>
        /// Minimum gap between resistance commands sent from Update.
        /// </summary>
        private static readonly TimeSpan ResistanceRefreshRate = TimeSpan.FromSeconds(1);

        private DebugScreen screen;
        private Backend.Device.BaseDevice device;
        private Backend.Device.ResistanceController resistanceController;

        private int targetPower = 100;
        private double targetSlope = 0;
        private bool powerMode = true;
        /// <summary>
        /// Time of the last resistance command. If Start's first command returned false, this keeps
        /// its default value, so the first Update sends a command at once.
        /// </summary>
        private DateTime resistanceSetAttemptTimestamp;

        private RiderPhysics physicalModel;

        protected override void Awake()
        {
            base.Awake();

            var userData = IoC.Get<IUserManager>().GetUser();
            // The physics model built from the rider's weight is passed along with the slope
            // whenever slope mode is active.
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

            resistanceController = new Backend.Device.ResistanceController(device);
            // The timestamp is recorded only when the command is accepted, so a rejected first
            // attempt is retried on the next frame.
            if (resistanceController.SetTargetPower(targetPower))
                resistanceSetAttemptTimestamp = DateTimeUtils.Now;
        }

        protected void Update()
        {
            string debugString = device?.Name + "\n"
                                 + $"Status: {device?.ConnectionStatus}\n"
                                 + $"Supported: {device?.SupportedCommands}\n"
                                 + $"Cadence: {device?.CurrentValue(SydenorAttribute.Cadence)?.Value}";

            screen.SetDeviceInfo(debugString);
            screen.SetCurrentPower($"{device?.CurrentValue(SydenorAttribute.Power)?.Value} W");
            screen.SetTargetPower($"{targetPower} W");
            // Slope is stored as a fraction: 0.05 is shown as 5%.
            screen.SetTargetSlope($"{targetSlope * 100:#0.#}%");
            
            DateTime now = DateTimeUtils.Now;

            // The null check covers frames after Start has closed the screen without creating a
            // controller.
            if (resistanceController != null && now - resistanceSetAttemptTimestamp > ResistanceRefreshRate)
            {
                if (powerMode)
                    resistanceController.SetTargetPower(targetPower);
                else
                    resistanceController.SetTargetSlope(physicalModel, targetSlope);

                // The timestamp advances whether or not the command took effect, so repeated sends
                // stay one second apart.
                resistanceSetAttemptTimestamp = now;
            }
        }

        public void Close()
        {
            resistanceController.StopTraining();
        }

        public void SetDevice(Backend.Device.BaseDevice baseDevice)
        {
            if (device != null)
                throw new InvalidOperationException("Device can be set just once");

            // Null is rejected and a second call throws, so the device stays fixed for the life of
            // the screen.
            device = baseDevice ?? throw new ArgumentException("Device cannot be null");
        }

        public void AddPower(int increment)
        {
            targetPower += increment;
            powerMode = true;
        }

        public void AddSlope(double increment)
        {
            targetSlope += increment;
            powerMode = false;
        }
    }
}
