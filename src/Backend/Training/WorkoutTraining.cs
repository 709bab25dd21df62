/*
 * Runs a structured workout on a route. Each Update recomputes workout time as training time plus
 * skipped time, picks the matching interval and writes its target, scaled by the effort
 * multiplier, onto the rider before the base update runs. The resistance hook turns that target
 * into a slope or a power setpoint, passing power through a ramp-up controller. The completed
 * event fires once, when workout time reaches the workout's duration.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Workout;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training
{
    public class WorkoutTraining : BaseRouteTraining<WorkoutRider>
    {
        public const double MinEffortMultiplicator = 0.5;
        public const double MaxEffortMultiplicator = 1.5;
        private const double PauseTargetSlope = 0.005;
        private const int PauseTargetWatts = 100;
        private bool trainingCompletedInvoked;
        private int currentIntervalIndex;
        private double skippedTime;
        private readonly WorkoutTargetPowerController targetPowerController;
        private readonly RouteDetailData routeData;

        public double EffortMultiplicator { get; private set; } = 1.0;

        public WorkoutTraining(WorkoutRider rider, RouteDetailData route, Guid trainingSessionId,
            Func<WorkoutIntervalData, float> valueFunc)
            : base(rider, trainingSessionId)
        {
            AllowActivityImport = false;

            TargetValueFunc = valueFunc;

            currentIntervalIndex = 0;
            // Low threshold 0 W, seed 50 W, ramp 10 s: when measured power is 0 or below and the
            // target is at least 50 W, resistance restarts at 50 W and climbs to the target over
            // 10 s.
            targetPowerController = new WorkoutTargetPowerController(Clock.ClockInstance, 0, 50, 10);

            routeData = route;
        }

        public int RouteId => routeData.Id;

        public event EventHandler TrainingCompleted
        {
            add => trainingCompleted += value;
            remove => trainingCompleted -= value;
        }

        public Func<WorkoutIntervalData, float> TargetValueFunc { get; }
        public WorkoutData Workout => MainRider.Workout;

        public Trajectory Route => MainRider.Route;

        public double WorkoutTime => GetWorkoutTime(Time);
        public WorkoutIntervalData CurrentInterval => Workout.Intervals[currentIntervalIndex];

        private double TargetValue => TargetValueFunc(CurrentInterval);

        private bool IsCompleted => WorkoutTime >= Workout.Duration;

        public void GetTimes(out double time, out double workoutTime)
        {
            time = Time;
            workoutTime = GetWorkoutTime(time);
        }

        /// <summary>
        /// Shifts workout time by the given seconds. The sum is clamped to 0..Duration when used,
        /// so a negative value moves back no further than the start.
        /// </summary>
        public void Skip(double skipDuration)
        {
            skippedTime += skipDuration;
            UpdateCurrentInterval();
        }

        /// <summary>
        /// Clamps the value to 0.5..1.5 and reports whether the stored value changed: 2.0 becomes
        /// 1.5 and returns false if 1.5 was already set.
        /// </summary>
        public bool SetEffortMultiplicator(double value)
        {
            value = VTMath.Clamp(value, MinEffortMultiplicator, MaxEffortMultiplicator);
            if (value != EffortMultiplicator)
            {
                EffortMultiplicator = value;
                return true;
            }

            return false;
        }

        public override void Update()
        {
            // The interval and rider targets are refreshed before the base update so it sees
            // current values; the flag limits TrainingCompleted to a single firing.
            UpdateCurrentInterval();
            base.Update();

            if (IsCompleted && !trainingCompletedInvoked)
            {
                SafeInvoke(trainingCompleted);
                trainingCompletedInvoked = true;
            }
        }

        protected override ActivityDataBuilder SetUpActivityDataBuilder()
        {
            var builder = base.SetUpActivityDataBuilder();
            if (builder == null)
            {
                return null;
            }

            builder.SetTitle(Workout.Name)
                .SetActivityPhase(ActivityPhase.Normal)
                .SetActivityType(Workout.IsFtpTest()
                    ? ActivityTrainingType.WorkoutFtpTest
                    : ActivityTrainingType.Workout)
                .SetDistance(MainRider.ActivityDistance)
                .SetRouteId(routeData.Id);

            // HACK - some parts of the code consider that if the activity workoutId is not null then consider
            // the training as a workout training type. The activity type is ignored
            if (!Workout.IsFtpTest())
            {
                builder.SetWorkoutId(Workout.Id);
            }

            return builder;
        }

        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            double? instantPower = null;
            var targetPower = 0.0;

            var powerSample = deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Power);
            // A sample that fails validation is treated like no reading, which cancels any ramp.
            var hasPower = powerSample != null && TrainingSampleValidator.IsValid(powerSample);

            if (hasPower)
            {
                instantPower = deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Power).Value;
            }

            switch (Workout.Type)
            {
                case WorkoutType.Slope:
                    // Paused slope workouts hold a fixed 0.005 slope instead of the workout
                    // target.
                    var slope = IsRunning ? MainRider.TargetValue : PauseTargetSlope;
                    return controller.SetTargetSlope(MainRider.PhysicalModel, slope, 0, 1, flattenSlope: true);
                case WorkoutType.Power:
                    targetPower = MainRider.TargetValue;
                    break;
                case WorkoutType.PowerWeight:
                    targetPower = MainRider.TargetValue * MainRider.Weight;
                    break;
                case WorkoutType.FTP:
                    // FTP targets are percentages: 75 at an FTP of 240 W gives 180 W. The effort
                    // multiplier is already in TargetValue.
                    targetPower = 0.01 * MainRider.TargetValue * MainRider.Ftp;
                    break;
            }

            // Other workout types leave the target at 0, which the controller passes through;
            // while paused a fixed 100 W is set.
            return IsRunning
                ? controller.SetTargetPower(targetPowerController.SafeTargetPower(targetPower, instantPower))
                : controller.SetTargetPower(PauseTargetWatts);
        }

        private void UpdateCurrentInterval()
        {
            var index = Workout.GetIntervalIndex(WorkoutTime);
            if (index != currentIntervalIndex)
            {
                currentIntervalIndex = index;
                // Every interval change marks a lap.
                Lap();
            }

            // The unscaled target is kept alongside the scaled one that the resistance uses.
            MainRider.TargetValueOrig = TargetValue;
            MainRider.TargetValue = TargetValue * EffortMultiplicator;
            MainRider.WorkoutTime = WorkoutTime;
        }

        private double GetWorkoutTime(double trainingTime)
        {
            // Clamping lets IsCompleted fire exactly at Duration, even after skipping past it.
            return VTMath.Clamp(trainingTime + skippedTime, 0, Workout.Duration);
        }

        private void SafeInvoke(WeakEvent<EventHandler> callback)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { this, EventArgs.Empty });
        }
        
        private WeakEvent<EventHandler> trainingCompleted;

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            MainTrainingActivityAnalyticsData analyticsData = base.GetAnalyticsData();
            analyticsData.RouteId = RouteId;
            analyticsData.WorkoutId = Workout?.Id;
            // Worked time is reported as the full workout duration, or 0 without a workout.
            analyticsData.WorkedTime = Workout?.Duration ?? 0;
            return analyticsData;
        }

        public override AnalyticTrainingType GetAnalyticTrainingType()
        {
            return Workout.IsFtpTest() ? AnalyticTrainingType.FtpTest : AnalyticTrainingType.Workout;
        }
    }
}
