/*
 * Runs the device calibration screen. SetDevice, called before Start, stores the device and asks
 * it for its calibration type; the reply creates a KeepSpeedCalibrationController when the type is
 * keep-speed. Each frame, Update turns that controller's status, current speed and required speed
 * range into text on CalibrationScreen. Start closes the screen when no connected device was set,
 * and OnDestroy disposes the calibration controller.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.TireSize;
using Sydenor.Utils;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;
using UnitSystem = PeldaRia.Utils.Units.UnitSystem;

namespace Sydenor.UI.Device
{
    public class CalibrationScreenController : AppScreenController
    {
        private CalibrationScreen screen;
        private BaseDevice device;
        private BaseCalibrationController calibrationController;

        protected override void Start()
        {
            base.Start();

            screen = GetComponent<CalibrationScreen>();
            if (device == null || !device.IsConnected)
            {
                log.Warn("Device not set or not connected, exiting Calibration screen");
                screen.Close();
            }
        }

        protected void Update()
        {
            // Null when no calibration controller exists yet or when it is of another kind; the
            // switch then falls to default.
            var keepSpeedController = calibrationController as KeepSpeedCalibrationController;

            switch (keepSpeedController?.Status)
            {
                case RollDownCalibrationStatus.NotSupported:
                    screen.SetStatus("Calibration not supported");
                    break;
                case RollDownCalibrationStatus.NotCalibrated:
                    screen.SetStatus("Not calibrated yet");
                    break;
                case RollDownCalibrationStatus.WarmUp:
                    // Inclusive range check: with a minimum of 20, a maximum of 30 and a speed of
                    // 25 it is true, which adds the remaining keep-speed time to the text.
                    var inRange = keepSpeedController.Parameters.RequiredSpeedMin <= keepSpeedController.CalibrationSpeed && keepSpeedController.CalibrationSpeed <= keepSpeedController.Parameters.RequiredSpeedMax;
                    // The lower bound is the first element of FormatSpeedParts and the upper bound
                    // the full FormatSpeed text; every speed here is formatted with
                    // UnitSystem.Metric.
                    string statusText = "Calibration warm up" +
                        "\nCurrent speed: " + Sydenor.Utils.Units.FormatSpeed(keepSpeedController.CalibrationSpeed, UnitSystem.Metric) +
                        "\nKeep speed in range " + Sydenor.Utils.Units.FormatSpeedParts(keepSpeedController.Parameters.RequiredSpeedMin, UnitSystem.Metric)[0] + " - " + Sydenor.Utils.Units.FormatSpeed(keepSpeedController.Parameters.RequiredSpeedMax, UnitSystem.Metric) +
                        "\n" + (inRange ? "Continue next " + TimeFormatter.Format(keepSpeedController.TimeToFinishKeepSpeed.TotalSeconds, TimeFormat.Style4) + " seconds" : "");
                    screen.SetStatus(statusText);

                    break;

                case RollDownCalibrationStatus.Initializing:
                    screen.SetStatus("Initializing calibration" +
                        "\nCurrent speed: " + Sydenor.Utils.Units.FormatSpeed(keepSpeedController.CalibrationSpeed, UnitSystem.Metric) +
                        "\nKeep speed in range " + Sydenor.Utils.Units.FormatSpeedParts(keepSpeedController.Parameters.RequiredSpeedMin, UnitSystem.Metric)[0] + " - " + Sydenor.Utils.Units.FormatSpeed(keepSpeedController.Parameters.RequiredSpeedMax, UnitSystem.Metric) + "\n");

                    break;
                case RollDownCalibrationStatus.InProgress:
                    screen.SetStatus("Stop pedalling, calibration in progress" +
                        "\nCurrent speed: " + Sydenor.Utils.Units.FormatSpeed(keepSpeedController.CalibrationSpeed, UnitSystem.Metric) + "\n");
                    break;
                case RollDownCalibrationStatus.Success:
                    screen.SetStatus("Calibration succeeded, exit the screen");
                    break;
                case RollDownCalibrationStatus.Failed:
                    screen.SetStatus("Calibration failed, exit the screen and retry please");
                    break;
                default:
                    // A keep-speed status that matched no case is reported raw. Otherwise, as
                    // before the type reply arrives or with a controller of another kind, the
                    // controller's type name is shown, which is blank when there is no controller.
                    if (keepSpeedController?.Status != null && calibrationController != null)
                    {
                        screen.SetStatus(string.Format("Unknown calibration controller status: {0}", calibrationController.Status));
                    }
                    else
                    {
                        screen.SetStatus(string.Format("Calibration {0} not supported", calibrationController?.GetType()));
                    }

                    break;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            calibrationController?.Dispose();
        }

        /// <summary>
        /// May be called only once and only with a non-null device; a second call throws
        /// InvalidOperationException and null throws ArgumentException.
        /// </summary>
        public void SetDevice(BaseDevice baseDevice)
        {
            if (device != null)
                throw new InvalidOperationException("Device can be set just once");

            device = baseDevice ?? throw new ArgumentException("Device cannot be null");

            // The calibration controller is created later, in this reply callback, so Update shows
            // the "not supported" text until the reply arrives and after any failed reply.
            device.SendCommand(CommandFactory.GetCalibrationType((status, type) =>
            {
                // A failed command or a missing type is only logged; no controller is created.
                if (!status.IsSuccess || !type.HasValue)
                {
                    log.Error(string.Format("Unable to get calibration type from device {0}", device));
                    return;
                }

                switch (type.Value)
                {
                    case RollDownCalibrationType.HitSpeed:
                        // The hit-speed type creates no controller, so the screen keeps reporting
                        // calibration as not supported.
                        log.Warn("Hit speed calibration not implemented yet");
                        break;
                    case RollDownCalibrationType.KeepSpeed:
                        calibrationController = new KeepSpeedCalibrationController(device);
                        break;
                    default:
                        // Any other type value throws inside the callback.
                        throw new ArgumentOutOfRangeException();
                }
            }));
        }
    }
}
