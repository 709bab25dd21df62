/*
 * Holds one shared set of rider and bike physical values that devices read: rider weight, bike
 * weight, wheel circumference, rolling resistance and wind speed. GetInstance creates the single
 * instance lazily through a private constructor that seeds the defaults. The three writable
 * setters share one pattern: reject a value below a floor with ArgumentOutOfRangeException, then
 * ignore a new value within ComparisionTolerance of the stored one.
 */
using System;
using Sydenor.Backend.Training.Physics;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Class instance can be passed to devices and their Training Control commands instances to describe physical setting of cycling environment.
    /// </summary>
    public class DeviceEnvironment : IDeviceEnvironment
    {
        private static DeviceEnvironment instance;

        // ISOStandardCoefficients
        public const double MinBikeWeight = 6.0;
        public const double RollingResistanceCoefficientWoodenTrack = 0.001;
        public const double RollingResistanceCoefficientSmoothConcrete = 0.002;
        public const double RollingResistanceCoefficientAsphaltRoad = 0.004;
        public const double RollingResistanceCoefficientRoughRoad = 0.008;

        public const double DefaultRollingResistanceCoefficient = RollingResistanceCoefficientAsphaltRoad;
        public const double DefaultWindSpeed = 0;

        public const double DefaultWheelCircumference = 2.096;

        public const double MinUserWeight = double.Epsilon;
        public const double MinWheelCircumference = double.Epsilon;

        /// <summary>
        /// This is the absolute difference the setters use; for example, with BikeWeight at 8.0,
        /// setting 8.000005 differs by 0.000005, which is below 0.00001, so the stored 8.0 is kept.
        /// </summary>
        public const double ComparisionTolerance = 0.00001;

        #region Properties

        /// <summary>
        /// The instance is created on the first call through the null-coalescing assignment, and
        /// later calls return that same object, so changes made through the setters are seen by
        /// every caller.
        /// </summary>
        public static DeviceEnvironment GetInstance() { return instance ?? (instance = new DeviceEnvironment()); }

        public double RollingResistanceCoefficient { get; } = DefaultRollingResistanceCoefficient;

        private double userWeight;

        public double UserWeight
        {
            get { return userWeight; }
            set
            {
                // Zero and any negative weight fail here, since both are below Double.Epsilon, the
                // smallest positive double.
                if (value < Double.Epsilon)
                {
                    throw new ArgumentOutOfRangeException("userWeight", value, string.Format("Value must be bigger then {0}", Double.Epsilon));
                }

                if (Math.Abs(value - userWeight) < ComparisionTolerance)
                {
                    return;
                }

                userWeight = value;
            }
        }

        private double bikeWeight;

        public double BikeWeight
        {
            get { return bikeWeight; }
            set
            {
                // Unlike the other setters, BikeWeight has a real floor: 5.9 throws, while 6.0 is
                // accepted.
                if (value < MinBikeWeight)
                {
                    throw new ArgumentOutOfRangeException("BikeWeight", value, string.Format("Value must be bigger then {0}", MinBikeWeight));
                }

                if (Math.Abs(value - bikeWeight) < ComparisionTolerance)
                {
                    return;
                }

                bikeWeight = value;
            }
        }

        private double wheelCircumference;

        public double WheelCircumference
        {
            get { return wheelCircumference; }
            set
            {
                if (value < Double.Epsilon)
                {
                    throw new ArgumentOutOfRangeException("WheelCircumference", value, string.Format("Value must be bigger then {0}", Double.Epsilon));
                }

                if (Math.Abs(value - wheelCircumference) < ComparisionTolerance)
                {
                    return;
                }

                wheelCircumference = value;
            }
        }

        /// <summary>
        /// Recomputed on each read, so it follows later changes to either weight.
        /// </summary>
        public double TotalWeight => UserWeight + BikeWeight;

        /// <summary>
        /// It has no setter and is not assigned in the constructor, so it reads as 0.
        /// </summary>
        public double WindSpeed { get; }

        #endregion

        private DeviceEnvironment()
        {
            UserWeight = 75.0;
            // The setters run here, so a DefaultRoad weight below MinBikeWeight would make
            // construction, and therefore GetInstance, throw.
            BikeWeight = BikePhysicalModelProperties.DefaultRoad.Weight;
            WheelCircumference = DefaultWheelCircumference;
        }
    }
}
