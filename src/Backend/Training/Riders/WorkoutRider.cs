/*
 * Drives a rider through a structured workout while it also moves along a route. Route speed comes
 * from the physical model using power and the route slope, floored at 2 whenever there is power.
 * In parallel, the rider keeps a separate workout speed and distance computed on the workout's
 * target slope, which is zero except for slope workouts. Activity speed, distance and
 * ActivityDistance report these workout figures, not the route ones. All target attributes return
 * the externally set TargetValue, and the sample count follows the buffer of the one target
 * attribute chosen from the workout type.
 */
using System;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Workout;
using PeldaRia.Trajectories;
using UnityEngine;
using UnityEngine.Serialization;

namespace Sydenor.Backend.Training.Riders
{
    public sealed class WorkoutRider: BaseRouteRider
    {
        public WorkoutRider(WorkoutRiderSettings settings) : base(settings)
        {
            Workout = settings.WorkoutData;

            // The workout type selects the single target attribute to buffer. Any other type makes
            // construction fail.
            this.workoutTargetAttribute = this.Workout.Type switch
            {
                WorkoutType.Power => SydenorAttribute.TargetPower,
                WorkoutType.PowerWeight => SydenorAttribute.TargetPowerPerKg,
                WorkoutType.FTP => SydenorAttribute.TargetFTP,
                WorkoutType.Slope => SydenorAttribute.TargetSlope,
                _ => throw new Exception($"Unknown {nameof(WorkoutType)}: {this.Workout.Type}")
            };
            
            // Runs after workoutTargetAttribute is assigned, because the buffer setup reads it.
            InitializeSamplesBuffers();
        }
        
        private readonly SydenorAttribute workoutTargetAttribute;
        
        public override double ActivityDistance => workoutDistance;
        
        public WorkoutData Workout { get; }
        
        public double TargetValue { get; set; }
        public double TargetValueOrig { get; set; }
        public double WorkoutTime { get; set; }
        
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Latitude)
            {
                return Route != null ? Route.GetLatLon(RouteDistance).x : double.NaN;
            }

            if (attribute == SydenorAttribute.Longitude)
            {
                return Route != null ? Route.GetLatLon(RouteDistance).y : double.NaN;
            }

            // Any of the four target attributes returns TargetValue, whatever the workout type.
            if (attribute == SydenorAttribute.TargetPower || attribute == SydenorAttribute.TargetPowerPerKg || attribute == SydenorAttribute.TargetFTP || attribute == SydenorAttribute.TargetSlope)
            {
                return TargetValue;
            }

            return base.GetCurrentValue(attribute);
        }

        
        protected override double GetCurrentActivityValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Speed:
                    return workoutSpeed;
                case SydenorAttribute.Distance:
                    return workoutDistance;
                default:
                    return base.GetCurrentActivityValue(attribute);
            }
        }
        
        /// <summary>
        /// Workout-only speed and distance, kept apart from Speed and RouteDistance, which move the
        /// rider on the route.
        /// </summary>
        double workoutSpeed;
        double workoutDistance;

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            base.UpdateCurrentValues(deltaTime, deltaTrainingTime);
            
            if (!RealRider.ShouldUpdateCurrentValues(deltaTrainingTime))
            {
                return;
            }

            // Speed is computed first so UpdateDistance moves the route position with this
            // update's value.
            Speed = CalculateCurrentSpeedCycling(deltaTime);
            
            UpdateWorkoutActivityDataValues(deltaTime, deltaTrainingTime);
            
            UpdateDistance(deltaTrainingTime);
        }
        
        /// <summary>
        /// With positive power, a model result of 1.2 is raised to 2. Zero or NaN power still gives
        /// 0.
        /// </summary>
        const double MinSpeed = 2.0;
        
        double CalculateCurrentSpeedCycling(double deltaTime)
        {
            var power = GetCurrentValue(SydenorAttribute.Power);
            
            if (double.IsNaN(power) || power == 0.0)
            {
                return 0.0;
            }
            
            var slope = Route.GetSlope(RouteDistance);
            
            // No drafting and a force coefficient of 1 are used for the route speed.
            return Math.Max(PhysicalModel.CalculateSpeed(Speed, power, slope, 0.0, deltaTime, 1.0), MinSpeed);
        }
        
        void UpdateWorkoutActivityDataValues(double deltaTime, double deltaTrainingTime)
        {
            // Power-based workouts ride on flat ground. A slope workout uses TargetValue as the
            // slope.
            var workoutSlope = Workout.Type == WorkoutType.Slope ? TargetValue : 0.0;
            var power = GetCurrentValue(SydenorAttribute.Power);
            if (double.IsNaN(power) || power == 0.0)
            {
                workoutSpeed = 0.0;
            }
            else
            {
                // Starts from the previous workout speed and, unlike route speed, has no floor.
                workoutSpeed = PhysicalModel.CalculateSpeed(workoutSpeed, power, workoutSlope, 0.0, deltaTime, 1.0);
            }
            
            // Accumulates from construction; BackToStart leaves it unchanged.
            workoutDistance += workoutSpeed * deltaTrainingTime;
        }
        
        public override void BackToStart()
        {
            // Only the route position is reset; workout speed and distance keep their values.
            RouteDistance = 0;
        }

        public override void Finish(double trainingTime)
        {
            // Training time is truncated to whole seconds, so 125.8 is stored at 125.
            TryAddCurrentValueToBuffers((int) trainingTime);
        }

        protected override void InitializeSamplesBuffers()
        {
            AddAttributeBuffer(SydenorAttribute.Power);
            AddAttributeBuffer(workoutTargetAttribute);
            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
        }
        
        protected override int GetSampleCount()
        {
            // Returns 0 when the target buffer does not exist.
            return !samplesBuffers.TryGetValue(workoutTargetAttribute, out var buffer) ? 0 : buffer.Count;
        }
    }
}
