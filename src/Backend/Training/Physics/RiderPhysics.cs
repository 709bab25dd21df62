/*
 * Simulates a rider's speed from power output with an energy balance against gravity, rolling
 * resistance and air drag. Rider weight drives the derived values: total mass, an estimated height
 * and frontal area, and from those a base CdA. The bike's slope-keyed splines and a drafting curve
 * then scale that base CdA. CalculateSpeed uses PowerTransmissionEfficiency and GetOpposingForce,
 * and GetOpposingForce reaches GetCdA through GetCw. Static tables built once hold the drafting
 * curves and a slope-flattening map.
 */
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Maths;
using System;
using System.Collections.Generic;
using PeldaRia.Maths.Spline;

namespace Sydenor.Backend.Training.Physics
{
    public class RiderPhysics
    {
        public const double Crr = 0.004;
        public const double DefaultDragCoefficient = 0.677;
        public const double DefaultBmi = 23.5;
        public const double DefaultAirDensity = 1.22601; // 15C
        public const double DefaultDrivetrainEfficiency = 1;
        public const double MaxSpeed = 20; //72km/h
        public const double Gravity = 9.81;
        private static readonly LinearSpline slopeInterpolator;
        /// <summary>
        /// Drafting reduction curves keyed 0 to 3, each mapping a drafting factor to the fraction
        /// of CdA removed. The constructor always selects key 0.
        /// </summary>
        private static readonly Dictionary<int, LinearSpline> dfModels;

        private readonly LinearSpline dfModel;
        private BikePhysicalModelProperties bikeModelProperties;
        private double riderWeight;
        private double frontalArea;
        private double baseCdA;

        public double AirDensity { get; } = DefaultAirDensity;

        static RiderPhysics()
        {
            dfModels = new Dictionary<int, LinearSpline>();

            LinearSpline spline = new LinearSpline();
            spline.AddPoint(1, 0.4);
            spline.AddPoint(0.9, 0.3);
            spline.AddPoint(0.6, 0.13);
            spline.AddPoint(0.3, 0.065);
            spline.AddPoint(0, 0);

            dfModels.Add(0, spline);

            spline = new LinearSpline();
            spline.AddPoint(1, 0.45);
            spline.AddPoint(0.9, 0.3);
            spline.AddPoint(0.6, 0.23);
            spline.AddPoint(0.3, 0.1);
            spline.AddPoint(0, 0.05);

            dfModels.Add(1, spline);

            spline = new LinearSpline();
            spline.AddPoint(1, 0.55);
            spline.AddPoint(0.9, 0.4);
            spline.AddPoint(0.6, 0.3);
            spline.AddPoint(0.3, 0.2);
            spline.AddPoint(0, 0.1);

            dfModels.Add(2, spline);


            spline = new LinearSpline();
            spline.AddPoint(1, 0.75);
            spline.AddPoint(0.9, 0.6);
            spline.AddPoint(0.6, 0.5);
            spline.AddPoint(0.3, 0.4);
            spline.AddPoint(0, 0.3);

            dfModels.Add(3, spline);

            // Maps a positive slope to a gentler one for FlattenSlope. For example, 0.1 becomes
            // 0.0807.
            slopeInterpolator = new LinearSpline();
            slopeInterpolator.AddPoint(0, 0);
            slopeInterpolator.AddPoint(0.02, 0.02);
            slopeInterpolator.AddPoint(0.03, 0.0287);
            slopeInterpolator.AddPoint(0.04, 0.0373);
            slopeInterpolator.AddPoint(0.05, 0.047);
            slopeInterpolator.AddPoint(0.06, 0.0537);
            slopeInterpolator.AddPoint(0.07, 0.0614);
            slopeInterpolator.AddPoint(0.08, 0.0686);
            slopeInterpolator.AddPoint(0.09, 0.0751);
            slopeInterpolator.AddPoint(0.1, 0.0807);
            slopeInterpolator.AddPoint(0.11, 0.0862);
            slopeInterpolator.AddPoint(0.12, 0.0914);
            slopeInterpolator.AddPoint(0.14, 0.1012);
            slopeInterpolator.AddPoint(0.15, 0.1059);
            slopeInterpolator.AddPoint(0.16, 0.1104);
            slopeInterpolator.AddPoint(0.18, 0.1188);
            slopeInterpolator.AddPoint(0.2, 0.1268);
        }

        public RiderPhysics(double weight, BikePhysicalModelProperties bikeModelProperties)
        {
            this.bikeModelProperties = bikeModelProperties;
            riderWeight = weight;
            dfModel = dfModels[0];
            SetDerivedProperties();
        }

        #region Public Properties

        public double RiderWeight
        {
            get => riderWeight;
            set
            {
                // An equal weight skips recalculating the derived values.
                if (value == riderWeight)
                    return;
                riderWeight = value;
                SetDerivedProperties();
            }
        }

        public double DragCoefficient => DefaultDragCoefficient;

        public double DrivetrainEfficiency => DefaultDrivetrainEfficiency;

        public double TotalWeight { get; private set; }

        #endregion

        /// <summary>
        /// Advances the speed by one time step using kinetic energy: v² grows by 2·(power −
        /// resisting power)·Δt / mass. For example, 82.5 kg total, 10 m/s and a 100 W surplus over
        /// 1 s give v² = 100 + 2·100·1/82.5 ≈ 102.4, about 10.12 m/s.
        /// </summary>
        public double CalculateSpeed(double currentSpeed, double power, double slope, double draftingFactor, double deltaTime, double frc = 1)
        {
            double pte = PowerTransmissionEfficiency(slope) * DrivetrainEfficiency;
            power *= pte;

            double deltaEnergy;
            // A NaN or non-positive speed restarts from rest, where no resisting power applies.
            if (!double.IsNaN(currentSpeed) && currentSpeed > 0)
            {
                // Multiplying the opposing force by speed turns it into power, comparable with the
                // rider's watts.
                double totalOpposingForce = GetOpposingForce(currentSpeed, slope, draftingFactor, frc).Total * currentSpeed;
                deltaEnergy = power - totalOpposingForce;
            }
            else
            {
                currentSpeed = 0;
                deltaEnergy = power;
            }
            double v2 = currentSpeed * currentSpeed + (2 * deltaEnergy * deltaTime / TotalWeight);
            // A negative v² means resistance would take the speed past zero within this step, so
            // the speed floors at 0.
            double nv = v2 < 0 ? 0 : Math.Sqrt(v2);
            
            // Below 1 m/s with no positive power the rider stops outright, while positive power
            // keeps even a slow speed. The result is then capped at 20 m/s.
            if (nv < 1)
            {
                if (power <= 0)
                {
                    nv = 0;
                }
            }
            return VTMath.Clamp(nv, 0, MaxSpeed);
        }

        public OpposingForce GetOpposingForce(double speed, double slope, double draftingFactor, double frc = 1)
        {
            // Uses slope directly as the sine of the grade. frc scales the climbing force and
            // mirrors on descents: frc 0.8 gives 80% on climbs but 1.2 times the negative, pushing
            // force downhill. Rolling resistance ignores both slope and frc. Drag is 0.5·ρ·CdA·v²,
            // also scaled by frc.
            double forceOnBike = TotalWeight * Gravity;
            double slopeForce = slope * forceOnBike;
            if (slope <= 0)
                slopeForce *= 2 - frc;
            else
                slopeForce *= frc;          

            double rollingResistanceForce = Crr * forceOnBike;
            double cw = GetCw(slope, draftingFactor);
            double dragForce = 0.5 * cw * (speed * speed) * frc;
            return new OpposingForce(slopeForce, dragForce, rollingResistanceForce);
        }

        public double GetCdA(double slope, double draftingFactor)
        {
            LinearSpline cdaSpline = bikeModelProperties.Cda;
            // Slopes outside the spline's range use its end values.
            slope = VTMath.Clamp(slope, cdaSpline.FirstX, cdaSpline.LastX);
            double cda = baseCdA * cdaSpline.Y(slope);
            draftingFactor = VTMath.Clamp(draftingFactor, 0, 1);
            // With model 0, a drafting factor of 1 removes 40% of CdA and 0.6 removes 13%. Zero or
            // less skips the curve.
            if (draftingFactor > 0)
                return cda * (1 - dfModel.Y(draftingFactor));
            else
                return cda;
        }

        public double GetCw(double slope, double draftingFactor)
        {
            return GetCdA(slope, draftingFactor) * AirDensity;
        }

        public double PowerTransmissionEfficiency(double slope)
        {
            LinearSpline pteSpline = bikeModelProperties.Pte;
            // With the TT default, slope 0.08 or steeper gives 0.94.
            slope = VTMath.Clamp(slope, pteSpline.FirstX, pteSpline.LastX);
            return pteSpline.Y(slope);
        }

        /// <summary>
        /// Runs only at construction and when the rider weight changes. TotalWeight keeps the bike
        /// weight read at that time, so a later change to bikeModelProperties.Weight is not seen
        /// until this runs again.
        /// </summary>
        private void SetDerivedProperties()
        {
            TotalWeight = riderWeight + bikeModelProperties.Weight;
            frontalArea = GetFrontalArea(riderWeight, GetHeightEstimate(riderWeight, DefaultBmi));
            baseCdA = frontalArea * DragCoefficient;
        }

        /// <summary>
        /// Inverts BMI = weight / height². For example, 75 kg at 23.5 gives √3.19 ≈ 1.79 m.
        /// </summary>
        public static double GetHeightEstimate(double weight, double bmi)
        {
            return Math.Sqrt(weight / bmi);
        }

        public static double GetFrontalArea(double weight, double height)
        {
            // For 75 kg and 1.79 m: 0.0293·1.52·6.27 + 0.0604 ≈ 0.34 m², which makes baseCdA ≈
            // 0.34·0.677 ≈ 0.23.
            return 0.0293 * Math.Pow(height, 0.725) * Math.Pow(weight, 0.425) + 0.0604;
        }

        /// <summary>
        /// Flat and downhill slopes pass through unchanged. Climbs are capped at 0.2, which maps to
        /// 0.1268, then run through the table, so 0.05 becomes 0.047.
        /// </summary>
        public static double FlattenSlope(double slope)
        {
            if (slope <= 0)
                return slope;
            slope = Math.Min(slope, 0.2);
            return slopeInterpolator.Y(slope);
        }
    }
}
