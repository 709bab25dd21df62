using System.Collections.Generic;
using System.Linq;
using PeldaRia.AR;
using Sydenor.Backend.Training.Physics;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using UnityEngine;

namespace Sydenor.Backend.Training.Drafting
{
    /// <summary>
    /// Works out how much one rider benefits from the riders ahead and how much power that saves.
    /// </summary>
    public class DraftingController
    {
        public const float MaxDraftingDistance = 15.0f;
        public const float BestDraftingDistance = 3.0f;
        public const float MinDraftingDistance = 1.0f;

        static readonly LinearSpline DraftingDistanceCurve = new LinearSpline();
        static readonly LinearSpline DraftingLaneCurve = new LinearSpline();

        readonly List<ARLaneObject> draftableRiders = new List<ARLaneObject>();

        public DraftingController(int riderId, RiderPhysics physicalModel)
        {
            RiderId = riderId;
            PhysicalModel = physicalModel;
        }

        static DraftingController()
        {
            //Create static curve for reduction percent of drafting distance in meters
            //On 1m it's 0
            DraftingDistanceCurve.AddPoint(1, 0);
            //On 3m it's 1
            DraftingDistanceCurve.AddPoint(3, 1);
            //On maxDistance it's 0
            DraftingDistanceCurve.AddPoint(15, 0);

            //Create static curve for reduction percent by lane distance
            //On 0.5 lane it's 1
            DraftingLaneCurve.AddPoint(0.5, 1);
            //giving the distance of 1.5 it's 0
            DraftingLaneCurve.AddPoint(1.5, 0);
        }

        public HashSet<int> ExcludedRiderIds { get; } = new HashSet<int>();

        public int RiderId { get; }
        public RiderPhysics PhysicalModel { get; }

        public float Factor { get; private set; }
        public float FactorPrediction { get; private set; }

        /// <summary>
        /// Past 3 m the better of the current and the 2-second predicted factor is used, so the
        /// resistance does not drop the moment the rider falls behind.
        /// </summary>
        public float FactorForResistanceControl
        {
            get
            {
                //We don't turn off drafting immediately. 
                //It could changed at next slope phase before we achieve min draft distance of 3 meters
                //so we take the best drafting factor on this phase
                if (!(Distance > BestDraftingDistance))
                {
                    return Factor;
                }

                return Mathf.Max(Factor, FactorPrediction);
            }
        }

        public float Distance { get; private set; }

        public double PowerSaving { get; private set; }
        public double PowerPercentSaving { get; private set; }

        /// <summary>
        /// A NaN distance means no rider ahead gives any drafting.
        /// </summary>
        public bool IsDraftingActive => !float.IsNaN(Distance);

        public void Update(double slope, double speed, ARLaneObjectsController arRidersController)
        {
            // A negative speed, or a main rider that is not found, clears every value.
            if (speed < 0 || arRidersController == null ||
                !arRidersController.ArRiders.TryGetValue(RiderId, out var mainRider))
            {
                Reset();
                return;
            }

            draftableRiders.Clear();
            foreach (var kvp in arRidersController.ArRiders)
            {
                //Exclude from rider who blocks the way
                if (ExcludedRiderIds.Contains(kvp.Key))
                {
                    continue;
                }

                draftableRiders.Add(kvp.Value);
            }

            (Factor, Distance) = ComputeDraftingParameter(mainRider, draftableRiders, 0);
            (FactorPrediction, _) = ComputeDraftingParameter(mainRider, draftableRiders, 2);

            (PowerSaving, PowerPercentSaving) = GetPowerSaving(Factor, slope, speed);
        }

        public void Reset()
        {
            Factor = 0;
            FactorPrediction = 0;
            Distance = float.NaN;
            PowerSaving = 0;
            PowerPercentSaving = 0;
        }

        /// <summary>
        /// Returns the combined factor in 0..1 and the gap to the rider giving the best factor, or
        /// NaN when none helps.
        /// </summary>
        internal static (float, float) ComputeDraftingParameter(
            ARLaneObject mainRider, IEnumerable<ARLaneObject> arRiders, float prediction)
        {
            //Distance will be only updated by drafting rider
            var distance = float.NaN;
            if (mainRider == null)
            {
                return (0, distance);
            }

            var maxCoef = 0f;
            var resultSum = 0f;
            // The main rider is skipped by reference, so it may be left in the list.
            foreach (var distRider in arRiders)
            {
                if (distRider == mainRider)
                {
                    continue;
                }

                var (currentCoef, currentDist) = GetRiderDraftingParameter(mainRider, distRider, prediction);
                if (currentCoef > maxCoef)
                {
                    maxCoef = currentCoef;
                    distance = currentDist;
                }

                resultSum += currentCoef;
            }

            //we include the most effective draftable rider to have 90% 
            //and other riders are given a bonus to sum everything to 100%
            var result = Mathf.Clamp01(0.9f * maxCoef + 0.1f * (resultSum - maxCoef));
            return (result, distance);
        }

        internal static (float, float) GetRiderDraftingParameter(
            ARLaneObject target, ARLaneObject other, float prediction)
        {
            // Positions are extrapolated linearly by speed times the prediction time.
            var backDistance = other.Distance + (other.Speed * prediction);
            var distance = target.Distance + target.Speed * prediction;
            // A positive delta means the other rider is ahead. The curve peaks at 3 m and gives
            // nothing at 1 m and at 15 m.
            var delta = backDistance - distance;

            var distFactor = (float) DraftingDistanceCurve.Y(delta);
            // No distance benefit, so the lane check is skipped and NaN tells callers there is no
            // gap to report.
            if (distFactor == 0)
            {
                return (0, float.NaN);
            }

            var backLane = other.Lane + prediction * other.DeltaLane;
            var lane = target.Lane + prediction * target.DeltaLane;
            // Full benefit within half a lane, falling to none at 1.5 lanes apart.
            var deltaLane = Mathf.Abs(backLane - lane);
            var laneFactor = (float) DraftingLaneCurve.Y(deltaLane);

            return (Mathf.Clamp01(distFactor * laneFactor), delta);
        }

        internal (double, double) GetPowerSaving(float draftingFactor, double slope, double speed)
        {
            if (draftingFactor <= 0)
            {
                return (0, 0);
            }

            //Reduction corresponds to the reduction in the drag rider + draft factor
            var cwOrig = PhysicalModel.GetCw(slope, 0);
            var cwDraft = PhysicalModel.GetCw(slope, draftingFactor);
            // The force is worked out without drafting, and is used as the base
            // for the saving.
            var originalForce = PhysicalModel.GetOpposingForce(speed, slope, 0, 1);

            return ComputePowerSaving(speed, cwOrig, cwDraft, originalForce);
        }

        internal static (double, double) ComputePowerSaving(
            double speed, double cwOrig, double cwDraft, Riders.OpposingForce forceOrig)
        {
            //Reduce in aero resistance force multiply on speed to find pow reduce (in watts).
            var percentDraft = 1 - cwDraft / cwOrig;
            // The saved power is drag force times speed times the share of drag removed, in watts.
            var powerSaving = forceOrig.Drag * speed * percentDraft;

            //Percentage we can calculate from total force without average wind speed (because average is 0)
            var totalForce = forceOrig.Drag + forceOrig.RollingResistance + (forceOrig.Gravity > 0 ? forceOrig.Gravity : 0);
            // For example, drag 20 N, rolling 5 N, no gravity and a 30% drag cut give 0.3*0.8*100
            // = 24%.
            var percentSaving = percentDraft * (forceOrig.Drag / totalForce) * 100f;

            return (powerSaving, percentSaving);
        }
    }
}
