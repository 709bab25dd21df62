/*
 * Decides whether the real rider is active. Power from the device set drives the check, as in the
 * base class. A zero or invalid power reading does not count as inactivity while the rider's speed
 * stays above the stop threshold, so coasting keeps the rider active.
 */
using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Riders.Checkers
{
    public class MovingChecker : PedalingChecker
    {
        /// <summary>
        /// 3 km/h expressed in m/s, about 0.83.
        /// </summary>
        const double StopSpeedThreshold = 3 / 3.6;

        static readonly TimeSpan DefaultChangeIntervalCycling = TimeSpan.FromSeconds(5);
        static readonly TimeSpan DefaultChangeIntervalRunning = TimeSpan.FromSeconds(2);

        static readonly TimeSpan DefaultLongInactivityInterval = TimeSpan.FromHours(2);

        readonly RealRider mainRider;

        public MovingChecker(RealRider realRider, DeviceSetManager deviceSetManager = null,
            TimeSpan changeInterval = default) : base(deviceSetManager, changeInterval)
        {
            mainRider = realRider ?? throw new ArgumentNullException(nameof(realRider));
        }

        /// <summary>
        /// True once more than two hours have passed since the last counted power reading, or since
        /// construction if there was none.
        /// </summary>
        public bool IsLongInactive => Clock.Now > lastActive + DefaultLongInactivityInterval;

        protected override TimeSpan GetDefaultChangeInterval() => DefaultChangeIntervalCycling;

        protected override TrainingSample GetCheckedSampleValue() =>
            deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Power);

        /// <summary>
        /// Compares the speed against the threshold in m/s.
        /// </summary>
        protected override bool CheckStillActive() => mainRider.GetCurrentValue(SydenorAttribute.Speed) > StopSpeedThreshold;
    }
}
