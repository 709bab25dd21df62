/*
 * Immutable keep-speed targets: an inclusive speed range and how long the speed must stay within
 * it, stored as given without checks.
 */
using System;

namespace Sydenor.Backend.Device.Calibration
{
    public struct KeepSpeedCalibrationParameters
    {
        public double RequiredSpeedMin { get; }

        public double RequiredSpeedMax { get; }

        public TimeSpan RequiredTime { get; }

        public KeepSpeedCalibrationParameters(double requiredSpeedMin, double requiredSpeedMax, TimeSpan requiredTime)
        {
            RequiredSpeedMin = requiredSpeedMin;
            RequiredSpeedMax = requiredSpeedMax;
            RequiredTime = requiredTime;
        }
    }
}
