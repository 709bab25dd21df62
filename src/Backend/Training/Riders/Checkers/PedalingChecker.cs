/*
 * Debounces a power-based activity flag. Each CheckActivity call stamps either lastActive or
 * lastNoActive with the clock. IsActive flips only when the current stamp is more than
 * changeInterval past the other one. For example, with 5 s, power last seen at t=10 and zero
 * readings from then on, the flag turns false at the call after t=15. If power returns at t=17
 * after a zero at t=16, the flag turns true only after t=21.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Riders.Checkers
{
    public class PedalingChecker
    {
        static readonly TimeSpan DefaultChangeInterval = TimeSpan.FromSeconds(5);

        protected readonly DeviceSetManager deviceSetManager;
        readonly TimeSpan changeInterval;

        bool isActive;
        protected TimeSpan lastActive = Clock.Now;
        /// <summary>
        /// Starting at MinValue makes the first valid power reading set IsActive true at once.
        /// </summary>
        TimeSpan lastNoActive = TimeSpan.MinValue;

        public PedalingChecker(DeviceSetManager deviceSetManager, TimeSpan changeInterval = default)
        {
            // A null argument is resolved from the Caliburn IoC container.
            this.deviceSetManager = deviceSetManager ?? IoC.Get<DeviceSetManager>();
            // A zero interval selects the virtual default. The override runs before any derived
            // constructor body, so it must not use instance fields.
            this.changeInterval = changeInterval == default ? GetDefaultChangeInterval() : changeInterval;
        }

        public Action<bool> ActivityChangedAction { get; set; }

        public bool IsActive
        {
            get => isActive;
            set
            {
                // ActivityChangedAction fires only on a real change.
                if (value == isActive)
                {
                    return;
                }

                isActive = value;
                ActivityChangedAction?.Invoke(isActive);
            }
        }

        public void CheckActivity()
        {
            //edge case is if power is 0 or negative, but it's still active
            var power = GetCheckedSampleValue();
            // Null, non-positive or invalid power counts as no activity unless CheckStillActive
            // overrides it. In that case neither timestamp moves.
            if (power == null || power.Value <= 0 || !TrainingSampleValidator.IsValid(power))
            {
                if (CheckStillActive())
                {
                    return;
                }

                lastNoActive = Clock.Now;

                if (lastNoActive > lastActive + changeInterval)
                {
                    IsActive = false;
                }

                return;
            }

            lastActive = Clock.Now;

            if (lastActive > lastNoActive + changeInterval)
            {
                IsActive = true;
            }
        }

        protected virtual TimeSpan GetDefaultChangeInterval() => DefaultChangeInterval;

        protected virtual TrainingSample GetCheckedSampleValue() =>
            deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Power);

        protected virtual bool CheckStillActive() => false;
    }
}
