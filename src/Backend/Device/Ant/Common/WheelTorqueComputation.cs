using System;

namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Power and speed from consecutive wheel torque pages, as the ANT+ power profile defines:
    /// power = 128 * pi * d(torque) / d(period) in watts, and speed = circumference * d(events) *
    /// 2048 / d(period) in metres per second. When the event count repeats for StoppedAfterRepeats
    /// pages, the wheel is taken as stopped and both turn to zero.
    /// </summary>
    public class WheelTorqueComputation
    {
        /// <summary>
        /// About three seconds of pages at the 4 Hz ANT+ rate.
        /// </summary>
        private const int StoppedAfterRepeats = 12;

        private readonly IDeviceEnvironment environment;
        private WheelTorque last;
        private int repeats;

        public WheelTorqueComputation(IDeviceEnvironment environment)
        {
            this.environment = environment;
        }

        public double? Power { get; private set; }

        /// <summary>
        /// Metres per second.
        /// </summary>
        public double? Speed { get; private set; }

        /// <summary>
        /// True when Power and Speed were updated by this page.
        /// </summary>
        public bool Process(WheelTorque value)
        {
            if (value == null)
            {
                return false;
            }

            if (last == null)
            {
                last = value;
                return false;
            }

            var events = (value.EventCount - last.EventCount + 256) % 256;
            if (events == 0)
            {
                repeats++;
                if (repeats != StoppedAfterRepeats)
                {
                    return false;
                }

                Power = 0;
                Speed = 0;
                return true;
            }

            repeats = 0;
            var period = (value.WheelPeriod - last.WheelPeriod + 65536) % 65536;
            var torque = (value.AccumulatedTorque - last.AccumulatedTorque + 65536) % 65536;
            last = value;

            if (period == 0)
            {
                return false;
            }

            Power = 128 * Math.PI * torque / period;
            Speed = environment.WheelCircumference * events * 2048.0 / period;
            return true;
        }
    }
}
