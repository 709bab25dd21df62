/*
 * Each converter multiplies by the source unit's factor in a base unit of its quantity and divides
 * by the target's. Any two units of one group therefore convert, and a unit converted to itself
 * comes back unchanged up to floating-point rounding. The factor tables are private switches that
 * throw through NotOf for any unit outside their group, including units not listed. Pace reverses
 * the ratio because its distance sits in the denominator. Only the mile constant is shared, which
 * keeps length, speed and pace consistent.
 */
using System;

namespace PeldaRia.Utils.Units
{
    /// <summary>
    /// Converts values between units of one quantity; a unit of another quantity throws
    /// ArgumentException. Information units step by 1024.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// The international mile, exactly 1609.344 m, used by length, speed and pace alike.
        /// </summary>
        private const double MetersPerMile = 1609.344;

        public static double ConvertLength(double value, Unit from, Unit to)
        {
            // The source factor is looked up first, so a wrong source unit throws before the
            // target is checked. For example, 5 km to miles is 5 * 1000 / 1609.344, about 3.107.
            return value * LengthInMeters(from) / LengthInMeters(to);
        }

        public static double ConvertInformation(double value, Unit from, Unit to)
        {
            // For example, 1.5 GB to MB is 1.5 * 1073741824 / 1048576 = 1536.
            return value * InformationInBytes(from) / InformationInBytes(to);
        }

        public static double ConvertSpeed(double value, Unit from, Unit to)
        {
            // For example, 36 km/h is 36 * (1000 / 3600) = 10 m/s.
            return value * SpeedInMetersPerSecond(from) / SpeedInMetersPerSecond(to);
        }

        public static double ConvertEnergy(double value, Unit from, Unit to)
        {
            return value * EnergyInJoules(from) / EnergyInJoules(to);
        }

        public static double ConvertMass(double value, Unit from, Unit to)
        {
            // For example, 10 kg is 10 / 0.45359237, about 22.05 lb.
            return value * MassInKilograms(from) / MassInKilograms(to);
        }

        /// <summary>
        /// Pace is time per distance, so it scales with the distance unit: 4.5 min/km is about
        /// 7.24 min/mi.
        /// </summary>
        public static double ConvertPace(double value, Unit from, Unit to)
        {
            // The target's distance is multiplied and the source's divided, the reverse of the
            // other converters, because a longer distance unit takes more minutes.
            return value * PaceDistanceInMeters(to) / PaceDistanceInMeters(from);
        }

        private static double LengthInMeters(Unit unit)
        {
            switch (unit)
            {
                case Unit.Millimeter: return 0.001;
                case Unit.Centimeter: return 0.01;
                case Unit.Meter: return 1;
                case Unit.Kilometer: return 1000;
                case Unit.Inch: return 0.0254;
                case Unit.Feet: return 0.3048;
                case Unit.Mile: return MetersPerMile;
                // Any unit not listed here throws, whether it belongs to another quantity or to
                // none.
                default: throw NotOf(unit, "length");
            }
        }

        private static double InformationInBytes(Unit unit)
        {
            switch (unit)
            {
                case Unit.Byte: return 1;
                // Binary steps: each unit is 1024 of the one below.
                case Unit.Kilobyte: return 1024;
                case Unit.Megabyte: return 1024.0 * 1024;
                case Unit.Gigabyte: return 1024.0 * 1024 * 1024;
                default: throw NotOf(unit, "information");
            }
        }

        private static double SpeedInMetersPerSecond(Unit unit)
        {
            switch (unit)
            {
                case Unit.MetersPerSecond: return 1;
                // One km/h is 1000 m over 3600 s, about 0.2778 m/s.
                case Unit.KilometersPerHour: return 1000.0 / 3600;
                case Unit.MilesPerHour: return MetersPerMile / 3600;
                default: throw NotOf(unit, "speed");
            }
        }

        private static double EnergyInJoules(Unit unit)
        {
            switch (unit)
            {
                case Unit.Joule: return 1;
                case Unit.Kilojoule: return 1000;
                case Unit.Megajoule: return 1000000;
                default: throw NotOf(unit, "energy");
            }
        }

        private static double MassInKilograms(Unit unit)
        {
            switch (unit)
            {
                case Unit.Kilogram: return 1;
                // The international pound, defined as exactly 0.45359237 kg.
                case Unit.Pound: return 0.45359237;
                default: throw NotOf(unit, "mass");
            }
        }

        private static double PaceDistanceInMeters(Unit unit)
        {
            switch (unit)
            {
                case Unit.MinutesPerKilometer: return 1000;
                case Unit.MinutesPerMile: return MetersPerMile;
                default: throw NotOf(unit, "pace");
            }
        }

        private static ArgumentException NotOf(Unit unit, string quantity)
        {
            // The message holds the enum member's name, for example "Joule is not a unit of
            // length". The exception is returned rather than thrown so that each switch default
            // can throw it.
            return new ArgumentException(unit + " is not a unit of " + quantity);
        }
    }
}
