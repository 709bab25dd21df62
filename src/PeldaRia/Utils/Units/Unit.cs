/*
 * Measurement units numbered implicitly from zero, grouped as dimensionless, time, length, mass,
 * power, energy, speed, rates, temperature, data size and pace; inserting a member renumbers every
 * later one.
 */
using System;

namespace PeldaRia.Utils.Units
{
    public enum Unit
    {
        /// <summary>
        /// None is zero, so an uninitialized Unit reads as None.
        /// </summary>
        None,
        One,
        Percent,
        Tss,

        Nanosecond,
        Microsecond,
        Millisecond,
        Second,
        Minute,
        Hour,
        Day,

        Millimeter,
        Centimeter,
        Meter,
        Kilometer,
        Inch,
        Feet,
        Mile,

        Kilogram,
        Pound,

        Watt,
        Kilowatt,
        WattPerKg,
        PercentFtp,

        Joule,
        Kilojoule,
        Megajoule,

        MetersPerSecond,
        KilometersPerHour,
        MilesPerHour,

        BeatsPerMinute,
        RevolutionsPerMinute,

        Celcius,
        Fahrenheit,

        Byte,
        Kilobyte,
        Megabyte,
        Gigabyte,

        StepsPerMinute,
        MinutesPerKilometer,
        MinutesPerMile
    }
}
