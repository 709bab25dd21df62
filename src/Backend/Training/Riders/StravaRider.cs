using System;
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using UnityEngine;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Training.Riders {
    /// <summary>
    /// A <see cref="SydenorRider"/> with an active Trajectory so the rider can generate virtual power output.
    /// This could be used to represent another rider's progress in the activity (Another user or career rider).<br/>
    /// A Strava rider is the virtual Strava effort of a segment.
    /// </summary>
    public class StravaRider : SydenorRider, IRouteRider, IRider {
        private const double SmoothingParameter = 0.5;
        private const int SmoothingPointsGap = 3;
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly System.Random Rand = new System.Random();
        
        public LinearSpline TimeDistanceSpline { get; private set; } // This spline contains distance with respect to time points
        public LinearSpline DistanceTimeSpline { get; private set; }
        
        private int lapCount;
        private double lapLength;

        private readonly LiveSegmentEffort effort;

        private readonly double segmentStartDistance; // Distance of segment in the overal route
        private readonly double segmentLength;        // distance of segment length

        private bool shouldBeTerminated;

        public long SegmentId { get; }
        public bool ControlledBySegment { get; set; }
        public double TrainingTimeAtSegmentStart { get; set; }
        public double CurrentSegmentDistance { get; private set; } = 0;
        public double CurrentSegmentTime { get; private set; } = 0;

        public bool IsAtSegmentFinish { // is at segment finish
            get {
                // Counts as finished within 0.1 m of the segment length, past the segment length, or
                // at the route end.
                return Math.Abs(CurrentSegmentDistance - segmentLength) < 0.1
                    || CurrentSegmentDistance > segmentLength
                    || IsAtFinish;
            }
        }
        
        public double RealRiderInitialGap { get; private set; }

        // Route GPS data in geodetic coordinate system WGS-84. Coordinates are in radians.
        public Trajectory Route { get; private set; }
        public double RouteDistance { get; set; }

        public double FinishTime { get; private set; }

        public bool IsAtFinish { get { return RouteDistance >= Route.Length; } }

        public double Cadence { get; private set; }

        public bool ShouldBeTerminated { get { return shouldBeTerminated; } }

        public int Id {
            get { return riderId; }
            set { riderId = value; }
        }

        public override string NameLong { get { return Username; } }

        /// <summary>
        /// Shows the effort type, for example KOM, PR or QOM, in upper case.
        /// </summary>
        public override string NameShort { get { return effort.Type.ToString().ToUpper(); } }

        public int JerseyId { get; private set; }

        /// <summary>
        /// Pseudo-Distance that the rider has covered while riding in a strava segment.
        /// </summary>
        public double LapDistance {
            // For multi-lap routes the route distance is wrapped into the current lap. For a
            // single lap it is returned unchanged.
            get => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;
        }

        public EffortType EffortType { get { return effort.Type; } }

        public UserAvatarSetup AvatarSetup { get; }
        public bool HiddenInRiderListViews { get; set; } = true;

        public StravaRider(StravaRiderSettings settings, int smoothingPointsGap = SmoothingPointsGap, double smoothingParam = SmoothingParameter) :
            base(settings) {

            Route = settings.Route;
            var segmentStartDistance = settings.Segment.StartDistance;
            SegmentId = settings.Segment.Data.SegmentId;
            this.segmentStartDistance = segmentStartDistance;
            segmentLength = settings.Segment.Length;

            // Position calculated on update, each update because speed can be changed and deltaDistance will be dynamic
            RouteDistance = settings.SpawnDistance;
            RealRiderInitialGap = settings.RealRiderDistanceGap;
            effort = settings.Effort;
            
            // Must run after effort is assigned, because the effort type decides which recorded
            // time is read from each point.
            SmoothSegmentPoints(settings.Segment.Data.Points, smoothingPointsGap, smoothingParam);
            

            Username = effort.Name;
            Gender = settings.Gender;

            AvatarUrl = settings.AvatarUrl;
            JerseyId  = settings.JerseyId;

            SkinColor = settings.SkinColor;
            UserColor = settings.UserColor;

            lapCount  = 1;
            lapLength = settings.Route.Length;

            // Stays at MaxValue, meaning no finish has been recorded.
            FinishTime = double.MaxValue;

            Weight = settings.Weight;

            // The cadence is fixed for the whole ride at a random whole number from 70 to 89,
            // until the finish sets it to 0.
            Cadence = Rand.Next(70, 90);

            AvatarSetup = settings.AvatarSetup;
        }

        public void Terminate() {
            shouldBeTerminated = true;
        }

        public override bool SupportAttribute(SydenorAttribute attribute) {
            return attribute is SydenorAttribute.Distance or SydenorAttribute.Speed or SydenorAttribute.Cadence;
        }

        public override double GetCurrentValue(SydenorAttribute attribute) {
            return attribute switch {
                SydenorAttribute.Distance => RouteDistance,
                SydenorAttribute.Speed    => Speed,
                SydenorAttribute.Cadence  => Cadence,
                SydenorAttribute.Power    => 1.0,
                _                       => double.NaN
            };
        }

        /// <summary>
        /// Gets the distance of this rider in a given elapsed time since the start of the segment
        /// </summary>
        /// <param name="time">Elapsed time since the start of the segment</param>
        /// <returns>Returns the distance of the rider in the given elapsed time</returns>
        public double GetDistance(double time) { return TimeDistanceSpline.Y(time); }

        /// <summary>
        /// Gets the speed of this rider at a given elapsed time since the start of the segment
        /// </summary>
        /// <param name="time">Elapsed time since the start of the segment</param>
        /// <returns>Returns the speed of the rider at the given elapsed time</returns>
        public double GetSpeed(double time) {
            // The index is clamped to at least 1, so index - 1 is valid and times before or after
            // the spline use its first or last segment.
            int    index = VTMath.Clamp(TimeDistanceSpline.Index(time), 1, TimeDistanceSpline.Count - 1);
            double deltaDistance = TimeDistanceSpline.YAt(index) - TimeDistanceSpline.YAt(index - 1);
            double deltaTime     = TimeDistanceSpline.XAt(index) - TimeDistanceSpline.XAt(index - 1);

            // A zero time step between two points gives infinity or NaN, and NaN is ignored by
            // UpdateBySegment.
            return deltaDistance / deltaTime;
        }

        public double GetTimeGap(double distanceGap) {
            double deltaDistance = CurrentSegmentDistance + distanceGap;
            // This throws if DistanceTimeSpline was left null because the smoothed distance went
            // backwards.
            return DistanceTimeSpline.Y(deltaDistance) - CurrentSegmentTime;
        }

        public void BackToStart() {
        }

        public void SetMultiLap(int lapCount, double lapLength) {
            this.lapCount  = lapCount;
            this.lapLength = lapLength;
        }

        public void SetDistance(double distance) {
            RouteDistance = distance;
        }

        /// <summary>
        /// Sim devices can send time values that are 0 or larger then 1 second. We don't want to modify values at that point. 
        /// </summary>
        /// <param name="deltaTrainingTime">The time itself</param>
        /// <returns>Returns true, the xValue should be updated, otherwise false</returns>
        protected static bool ShouldUpdateCurrentValues(double deltaTrainingTime) {
            return deltaTrainingTime > 0 && deltaTrainingTime <= 1;
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime) {
            if (!ShouldUpdateCurrentValues(deltaTrainingTime) || ShouldBeTerminated) return;
            
            if (IsAtSegmentFinish) {
                UpdateInFinish(deltaTime, deltaTrainingTime);
                return;
            }

            if (ControlledBySegment) {
                UpdateBySegment();
            }
            else {
                // Without segment control, a random speed between 1 and 2 is used.
                Speed = Rand.NextDouble() + 1.0;
            }
        }

        private void UpdateBySegment() {
            // Update segment effort time
            double speed = GetSpeed(CurrentSegmentTime);
            // Speed is read at the previous segment time before CurrentSegmentTime advances, so it
            // lags one update.
            if (!double.IsNaN(speed))
                Speed = speed;
            CurrentSegmentTime = TrainingTime - TrainingTimeAtSegmentStart;

            double segmentDistance = GetDistance(CurrentSegmentTime);
            RouteDistance = segmentStartDistance + segmentDistance;
            CurrentSegmentDistance = segmentDistance;
        }

        private void UpdateInFinish(double deltaTime, double deltaTrainingTime) {
            Cadence = 0;

            double slope = Route.GetSlope(RouteDistance);
            // Coasts with zero power after the finish, so the physics model slows the rider on the
            // local slope.
            Speed = PhysicalModel.CalculateSpeed(Speed, 0, slope,
                0, deltaTime, 1);

            double deltaDistance = Speed * deltaTrainingTime;
            // Clamped so the rider never passes the route end.
            RouteDistance = Math.Min(RouteDistance + deltaDistance, Route.Length);
        }

        /// <summary>
        /// Smoothes the effort points to make it easier on the eyes. It folds effort elapsed time in the given distance.
        /// </summary>
        /// <param name="points">Effort points</param>
        /// <param name="gap">Number of neighbor points which are used to calculate elapsed time - Could be 2, 3, 5 , ...</param>
        /// <param name="smoothingCoeff">The smoothing parameter. Should be between 0 and 1.
        /// The more it gets closer to 1, the flat line curve is in the distance vs elapsed time curve - ~0.5 under normal conditions</param>
        internal void SmoothSegmentPoints(List<LiveSegmentPoint> points, int gap, double smoothingCoeff) {
            // A negative gap is treated as 0, which keeps every interior point.
            if (gap < 0) {
                Log.Warn("The gap should be positive number!");
                gap = 0;
            }
            
            var start = GetEffortTime(points[0]).TotalSeconds;           // The effort elapsed time at the start of the segment
            var startDistance = points[0].DistanceMeter;                 // The effort distance at the start of the segment

            var finish = GetEffortTime(points[points.Count - 1]).TotalSeconds; // The effort elapsed time at the end of the segment
            var finishDistance = points[points.Count - 1].DistanceMeter;       // The effort distance at the end of the segment

            var regressedPoints = new LinearSpline();
            regressedPoints.AddPoint(start, startDistance);
            regressedPoints.AddPoint(finish, finishDistance);
            var isDistanceTimeValid = true;
            var newSpline = new LinearSpline();
            newSpline.AddPoint(start, startDistance);
            var distanceTime = new LinearSpline(); // This one is used for distance to time lookup
            distanceTime.AddPoint(startDistance, start);
            var previousTime     = start;
            var previousDistance = startDistance;

            // Only interior points are filtered. The first and last points are always kept
            // unchanged.
            for (var i = 1; i < points.Count - 1; i++) {
                var current = points[i];

                var time = GetEffortTime(current).TotalSeconds;
                // Skips points closer than gap seconds to the last kept point or to the finish.
                if (time - previousTime < gap || finish - time < gap) continue; 
                
                // Blends the recorded distance towards the straight start-to-finish line. With
                // coefficient 0.5, recorded 100 m against a line value of 120 m gives 110 m.
                var distance = VTMath.Lerp(current.DistanceMeter, regressedPoints.Y(time), smoothingCoeff) ;
                
                newSpline.AddPoint(time, distance);
                if (isDistanceTimeValid) {
                    // Once one point goes backwards in distance, no further interior points are
                    // added to the lookup.
                    isDistanceTimeValid = TryAddToDistanceTimeSpline(distanceTime, time, distance, previousTime, previousDistance);
                }
                
                previousTime    = time;
                previousDistance = distance;
            }

            newSpline.AddPoint(finish, finishDistance);
            // Only the finish point decides the final validity, which overwrites the result from
            // the loop.
            isDistanceTimeValid = TryAddToDistanceTimeSpline(distanceTime, finish, finishDistance, previousTime, previousDistance);
            TimeDistanceSpline = newSpline;
            DistanceTimeSpline = isDistanceTimeValid ? distanceTime : null;
        }

        internal static bool TryAddToDistanceTimeSpline(LinearSpline spline, double time, double distance, double previousTime, double previousDistance) {
            // A point earlier in time is skipped but does not invalidate the lookup. Only
            // decreasing distance does.
            if (time < previousTime) return true;
            if (distance < previousDistance) return false;
            spline.AddPoint(distance, time);
            return true;
        }

        private TimeSpan GetEffortTime(LiveSegmentPoint point) {
            return effort.Type switch {
                EffortType.Kom => point.KomTime,
                EffortType.Qom => point.QomTime,
                EffortType.Pr  => point.PrTime,
                _              => throw new NotImplementedException()
            };
        }
    }
}
