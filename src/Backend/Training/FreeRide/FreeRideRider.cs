/*
 * Simulates a free-ride rider whose speed comes from current power on a fixed flat slope, with
 * distance integrated from that speed.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using PeldaRia.Extensions;

namespace Sydenor.Backend.Training.FreeRide
{
    public sealed class FreeRideRider : RealRider
    {
        private const double FreeRideDefaultSlope = 0.0; // %

        public FreeRideRider(RealRiderSettings settings) : base(settings)
        {
            InitializeSamplesBuffers();
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            base.UpdateCurrentValues(deltaTime, deltaTrainingTime);

            // Base values are updated first; when the guard rejects the step, Speed and Distance
            // keep their previous values.
            if (!ShouldUpdateCurrentValues(deltaTrainingTime))
            {
                return;
            }

            Speed = CalculateCurrentSpeedCycling(deltaTime);
            // Distance uses the training-time delta, not the wall-time delta; for example, Speed 8
            // over a 0.5 step adds 4.
            Distance += Speed * deltaTrainingTime;
        }

        private double CalculateCurrentSpeedCycling(double deltaTime)
        {
            var powerW = GetCurrentValue(SydenorAttribute.Power);
            // NaN or zero power returns speed 0 at once, so the rider stops without coasting.
            if (powerW.IsNaN() || powerW == 0)
            {
                return 0.0;
            }

            // The previous Speed is passed in so the physical model continues from it on a zero
            // slope.
            return PhysicalModel.CalculateSpeed(Speed, powerW, FreeRideDefaultSlope, 0, deltaTime);
        }

        protected override void InitializeSamplesBuffers()
        {
            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
        }
    }
}
