/*
 * Wraps one device that must advertise CyclingControllable and turns training requests into
 * commands for it. Slope and power targets first check whether the device supports the matching
 * command type and return false if it does not. The start, pause, resume and stop methods send
 * their commands without a support check. Every method returns the device's SendCommand result.
 */
using System;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Training.Physics;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    public class ResistanceController : SingleDeviceWrapper
    {
        #region ISourceDeviceData
        public ResistanceController(BaseDevice device) : base(device)
        {
            // The constructor rejects a device whose source types lack the controllable flag, so
            // it cannot be wrapped.
            if (!device.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
            {
                throw new ArgumentException("Device does not support resistance control");
            }
        }

        public override SourceDeviceType Type
        {
            get { return SourceDeviceType.ResistanceController; }
        }
        #endregion

        #region Data control
        public bool SupportTargetPowerMode
        {
            get { return Device.SupportsCommands(CommandType.SetTargetPower); }
        }

        public bool SupportTargetSlopeMode
        {
            get { return Device.SupportsCommands(CommandType.SetSimParameters); }
        }

        public bool SetTargetSlope(RiderPhysics model, double slope, double draftingFactor = 0, double frc = 1,
            bool flattenSlope = true)
        {
            if (!SupportTargetSlopeMode) return false;
            if (flattenSlope) slope = RiderPhysics.FlattenSlope(slope);

            // The wind coefficient comes from the flattened slope before frc scales it.
            double cw = model.GetCw(slope, draftingFactor);
            // frc scales uphill slopes down and downhill slopes up. For example, with frc 0.5 a
            // slope of 4 becomes 2, and a slope of -4 becomes -4 × 1.5 = -6. With frc 1 the slope
            // is unchanged.
            if (slope > 0)
                slope = slope * frc;
            else
                slope = slope * (2.0 - frc);
            var targetSlope = new SimModeParameters(slope, frc * cw);
            return Device.SendCommand(CommandFactory.SetSimModeParam(targetSlope));
        }

        public bool SetTargetPower(double power)
        {
            if (!SupportTargetPowerMode) return false;
            // The int cast truncates, so 249.9 W is sent as 249.
            return Device.SendCommand(CommandFactory.SetTargetPower((int)power));
        }

        public bool StartTraining()
        {
            return Device.SendCommand(CommandFactory.StartTraining());
        }

        public bool PauseTraining()
        {
            return Device.SendCommand(CommandFactory.PauseTraining());
        }

        public bool ResumeTraining()
        {
            return Device.SendCommand(CommandFactory.ResumeTraining());
        }

        public bool StopTraining()
        {
            return Device.SendCommand(CommandFactory.StopTraining());
        }
        #endregion
    }
}
