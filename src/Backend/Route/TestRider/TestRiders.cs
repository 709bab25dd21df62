/*
 * Sets up test riders. TestRiderDataHelper maps gender choices, builds time-based multiplier
 * curves and places each rider of a group at a starting distance along its route, and some modes
 * also scale its power base value. TestRiderSamples turns a base value and a curve into a sample
 * at a given time. PrepareTestRiderGroup numbers riders in enumeration order and hands that index
 * and the group size to PrepareTestRider, so the split and merge modes decide by position which
 * riders lag, lead or stand alone. One shared random generator backs every random choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Route.TestRider
{
    public class TestRiderData
    {
        public int UserId;
        public string UserName;
        public UserGender Gender;
        public string CountryCode;
        public Color SkinColor;
        public Color UserColor;
        public TestRiderSamples PowerSamples;
        public TestRiderSamples CadenceSamples;
        
        public double RouteDistance;
    }
    
    public static class TestRiderDataHelper
    {
        /// <summary>
        /// Shared by every method here, so successive calls draw from one sequence.
        /// </summary>
        private static readonly System.Random Random = new System.Random();

        public static UserGender GetGender(TestRiderGender gender)
        {
            switch (gender)
            {
                case TestRiderGender.Male: 
                    return UserGender.Male;
                case TestRiderGender.Female: 
                    return UserGender.Female;
                case TestRiderGender.Random: 
                    // A draw strictly above 0.5 picks Female, so both genders have about even
                    // odds.
                    return Random.NextDouble() > 0.5 ? UserGender.Female : UserGender.Male;
                default: 
                    return UserGender.Male;
            }
        }

        public static LinearSpline CreateCurve(TestRiderMode mode)
        {
            switch (mode)
            {
                case TestRiderMode.Constant: 
                    return CreateConstantCurve();
                case TestRiderMode.ConstantRandom: 
                    return CreateConstantCurve(true);
                case TestRiderMode.Attack: 
                    return CreateAttackCurve();
                default: 
                    // Unknown modes yield no curve, and TestRiderSamples.GetValue reads Curve
                    // without a check, so a null curve must not reach it.
                    return null;
            }
        }

        public static void PrepareTestRiderGroup(IEnumerable<global::Sydenor.Backend.Training.Riders.TestRider> riders, TestRidersMode mode)
        {
            int index = 0;
            // Count() enumerates riders once here and the foreach does it again, so the sequence
            // must yield the same riders in the same order both times.
            int riderCount = riders.Count();
            
            foreach (global::Sydenor.Backend.Training.Riders.TestRider rider in riders)
            {
                PrepareTestRider(rider, mode, index, riderCount);
                index++;
            }
        }

        public static void PrepareTestRider(global::Sydenor.Backend.Training.Riders.TestRider rider, TestRidersMode mode, int index, int riderCount)
        {
            // rider.Route must be set before preparation, because every placement below is derived
            // from its length.
            double routeLength = rider.Route.Length;
            
            switch (mode)
            {
                // OnTheStart and StartSort leave RouteDistance as it already is.
                case TestRidersMode.OnTheStart:
                    break;
                case TestRidersMode.UniformDistribution: // set all riders to different distance
                {
                    // Example: length 1000 with 4 riders gives an offset of 250 and distances 0,
                    // 250, 500 and 750.
                    double offset = routeLength / riderCount;
                    rider.RouteDistance = index * offset;
                }
                break;
                case TestRidersMode.RandomDistribution: // set all riders spread randomly
                    rider.RouteDistance = Random.NextDouble(0, routeLength);
                    break;
                case TestRidersMode.StartSort:
                    break;
                case TestRidersMode.GroupSplit1:
                    PrepareGroupSplit1(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupSplit2:
                    PrepareGroupSplit2(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupMerge1:
                    PrepareGroupMerge1(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupMerge2:
                    PrepareGroupMerge2(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.ConstantTesting:
                    // Riders go in blocks of five, five distance units apart: indices 0–4 start at
                    // 0, 5–9 at 5, and index 12 (2.4 floored to 2) at 10.
                    int group = (index * 0.2f).FloorToInt();
                    rider.RouteDistance = group * 5;
                    break;
                default:
                    rider.RouteDistance = 0;
                    break;
            } 
        }

        private static LinearSpline CreateConstantCurve(bool random = false)
        {
            // ConstantRandom draws one flat multiplier between 0.9 and 1.1 for the whole curve,
            // while Constant uses 1.
            double value = random ? Random.NextDouble(0.9, 1.1) : 1;
            
            LinearSpline curve = new LinearSpline();
            // The two equal points make a flat curve spanning time 0 to 30.
            curve.AddPoint(0, value);
            curve.AddPoint(30, value);
            
            return curve;
        }
        
        private static LinearSpline CreateAttackCurve()
        {
            LinearSpline curve = new LinearSpline();
            // The points stay at 1 until time 5, peak at 2 at time 8, drop to 1.5 at 15 and return
            // to 1 from 20 to 30, so the base value doubles at the peak.
            curve.AddPoint(0, 1);
            curve.AddPoint(5, 1);
            curve.AddPoint(8, 2);
            curve.AddPoint(15, 1.5);
            curve.AddPoint(20, 1);
            curve.AddPoint(30, 1);
            
            return curve;
        }
        
        private static void PrepareGroupSplit1(global::Sydenor.Backend.Training.Riders.TestRider rider, double routeLength, int index, int riderCount)
        {
            // Example: length 1000 gives a halfPoint of 500. The first half of the riders start
            // between 450 and 500 at half power, and the rest start between 500 and 550 at 1.5
            // times power.
            double halfPoint = routeLength * 0.5;
            double halfOffset = 50;
            
            // Samples may be absent, and then only the distance is set.
            TestRiderSamples powerSamples = rider.GetSamples(SydenorAttribute.Power);
         
            // Integer division: with 5 riders, indices 0 and 1 form the rear group and 2 to 4 the
            // front one.
            if (index < riderCount / 2)
            {
                rider.RouteDistance = Random.NextDouble(halfPoint - halfOffset, halfPoint);
                if (powerSamples != null)
                {
                    // BaseValue is scaled in place, so preparing the same rider twice compounds
                    // the factor, for example 0.5 × 0.5 = 0.25.
                    powerSamples.BaseValue *= 0.5;
                }
            }
            else
            {
                rider.RouteDistance = Random.NextDouble(halfPoint, halfPoint + halfOffset);
                if (powerSamples != null)
                {
                    powerSamples.BaseValue *= 1.5;
                }
            }
        }
        
        private static void PrepareGroupSplit2(global::Sydenor.Backend.Training.Riders.TestRider rider, double routeLength, int index, int riderCount)
        {
            double halfPoint = routeLength * 0.5;
            double halfOffset = 50;
            
            TestRiderSamples powerSamples = rider.GetSamples(SydenorAttribute.Power);
         
            // Every rider but the last starts just behind the midpoint at half power. The last one
            // starts exactly at the midpoint with 1.5 times power.
            if (index < riderCount - 1)
            {
                rider.RouteDistance = Random.NextDouble(halfPoint - halfOffset, halfPoint);
                if (powerSamples != null)
                {
                    powerSamples.BaseValue *= 0.5;
                }
            }
            else
            {
                rider.RouteDistance = halfPoint;
                if (powerSamples != null)
                {
                    powerSamples.BaseValue *= 1.5;
                }
            }
        }
        
        private static void PrepareGroupMerge1(global::Sydenor.Backend.Training.Riders.TestRider rider, double routeLength, int index, int riderCount)
        {
            double halfOffset = 50;
            // Example: length 1000 gives points at 450 and 550. The first half of the riders start
            // between 425 and 475 with 1.5 times power, and the rest start between 525 and 575
            // with half power, so the stronger group starts behind.
            double beforeHalfPoint = routeLength * 0.5 - halfOffset;
            double afterHalfPoint = routeLength * 0.5 + halfOffset;
            
            TestRiderSamples powerSamples = rider.GetSamples(SydenorAttribute.Power);
         
            if (index < riderCount / 2)
            {
                rider.RouteDistance = Random.NextDouble(beforeHalfPoint - halfOffset * 0.5, beforeHalfPoint + halfOffset * 0.5);

                if (powerSamples != null)
                {
                    powerSamples.BaseValue *= 1.5;
                }
            }
            else
            {
                rider.RouteDistance = Random.NextDouble(afterHalfPoint - halfOffset * 0.5, afterHalfPoint + halfOffset * 0.5);

                if (powerSamples != null)
                {
                    powerSamples.BaseValue *= 0.5;
                }
            }
        }
        
        private static void PrepareGroupMerge2(global::Sydenor.Backend.Training.Riders.TestRider rider, double routeLength, int index, int riderCount)
        {
            double halfOffset = 50;
            double beforeHalfPoint = routeLength * 0.5 - halfOffset;
            double afterHalfPoint = routeLength * 0.5 + halfOffset;
            
            TestRiderSamples powerSamples = rider.GetSamples(SydenorAttribute.Power);
         
            // Every rider but the last clusters around the earlier point with extra power, while
            // the last starts alone at the later point with half power.
            if (index < riderCount - 1)
            {
                rider.RouteDistance = Random.NextDouble(beforeHalfPoint - halfOffset * 0.5, beforeHalfPoint + halfOffset * 0.5);

                if (powerSamples != null)
                {
                    powerSamples.BaseValue *= 1.5;
                }
            }
            else
            {
                rider.RouteDistance = afterHalfPoint;

                if (powerSamples != null)
                {
                    powerSamples.BaseValue *= 0.5;
                }
            }
        }
        
        /// <summary>
        /// u1 is taken as 1 minus NextDouble so it lies in (0, 1] and Log never receives 0. The
        /// normal draw is then clamped, for example mean 100 and deviation 20 stay within 0 to 300.
        /// </summary>
        public static double NormalRandom(double mean, double deviation) 
        {
            // https://en.wikipedia.org/wiki/Box%E2%80%93Muller_transform
            double u1 = 1.0 - Random.NextDouble();
            double u2 = 1.0 - Random.NextDouble();
            double randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);
            
            return VTMath.Clamp(mean + deviation * randStdNormal, 0, 3 * mean);
        }
    }

    public class TestRiderSamples
    {
        public double BaseValue;
        public LinearSpline Curve;

        /// <summary>
        /// With repeat and a positive Curve.Interval, time wraps by modulo: an interval of 30 and a
        /// time of 75 sample at 15. Otherwise the raw time goes to Curve.Y.
        /// </summary>
        public double GetValue(double time, bool repeat = false)
        {
            double samplingTime = time;
            
            if (repeat)
            {
                double interval = Curve.Interval;
                if (interval > 0)
                {
                    samplingTime = time % interval;
                }
            }
            
            // The curve value multiplies the base, so a curve value of 2 on a base of 200 gives
            // 400.
            return BaseValue * Curve.Y(samplingTime);
        }
    }
}
