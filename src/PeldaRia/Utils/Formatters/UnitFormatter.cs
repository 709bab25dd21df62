using System;
using System.Collections.Generic;
using System.Globalization;
using PeldaRia.Utils.Units;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Writes values of one unit: the number with a set count of decimal places (fixed, or at
    /// most that many with trailing zeros dropped) and the unit's symbol. Style1 puts a space
    /// between number and symbol ("12.5 km/h"), Style2 none ("85%"); a unit without a symbol
    /// gives the number alone.
    /// </summary>
    public class UnitFormatter
    {
        private static readonly Dictionary<Unit, string> Symbols = new Dictionary<Unit, string>
        {
            { Unit.None, "" },
            { Unit.One, "" },
            { Unit.Percent, "%" },
            { Unit.Tss, "TSS" },
            { Unit.Nanosecond, "ns" },
            { Unit.Microsecond, "µs" },
            { Unit.Millisecond, "ms" },
            { Unit.Second, "s" },
            { Unit.Minute, "min" },
            { Unit.Hour, "h" },
            { Unit.Day, "d" },
            { Unit.Millimeter, "mm" },
            { Unit.Centimeter, "cm" },
            { Unit.Meter, "m" },
            { Unit.Kilometer, "km" },
            { Unit.Inch, "in" },
            { Unit.Feet, "ft" },
            { Unit.Mile, "mi" },
            { Unit.Kilogram, "kg" },
            { Unit.Pound, "lb" },
            { Unit.Watt, "W" },
            { Unit.Kilowatt, "kW" },
            { Unit.WattPerKg, "W/kg" },
            { Unit.PercentFtp, "% FTP" },
            { Unit.Joule, "J" },
            { Unit.Kilojoule, "kJ" },
            { Unit.Megajoule, "MJ" },
            { Unit.MetersPerSecond, "m/s" },
            { Unit.KilometersPerHour, "km/h" },
            { Unit.MilesPerHour, "mph" },
            { Unit.BeatsPerMinute, "bpm" },
            { Unit.RevolutionsPerMinute, "rpm" },
            { Unit.Celcius, "°C" },
            { Unit.Fahrenheit, "°F" },
            { Unit.Byte, "B" },
            { Unit.Kilobyte, "KB" },
            { Unit.Megabyte, "MB" },
            { Unit.Gigabyte, "GB" },
            { Unit.StepsPerMinute, "spm" },
            { Unit.MinutesPerKilometer, "min/km" },
            { Unit.MinutesPerMile, "min/mi" }
        };

        private readonly int decimalPlaces;
        private readonly string numberFormat;

        public UnitFormatter(Unit unit, int decimalPlaces = 0, DecimalPlacesFormat decimalPlacesFormat = DecimalPlacesFormat.Fixed)
        {
            Unit = unit;
            this.decimalPlaces = decimalPlaces;
            var digit = decimalPlacesFormat == DecimalPlacesFormat.Fixed ? "0" : "#";
            numberFormat = decimalPlaces > 0 ? "0." + new string(digit[0], decimalPlaces) : "0";
        }

        public Unit Unit { get; }

        /// <summary>
        /// The unit's symbol, e.g. "km/h" for kilometres per hour; empty for a plain number.
        /// </summary>
        public static string FormatUnit(Unit unit)
        {
            return Symbols.TryGetValue(unit, out var symbol) ? symbol : "";
        }

        /// <summary>
        /// Joins a number and a unit symbol (the two parts from FormatParts) in the given style.
        /// </summary>
        public static string Format(string[] parts, UnitFormat format)
        {
            if (parts == null || parts.Length == 0)
            {
                return "";
            }

            if (parts.Length == 1 || string.IsNullOrEmpty(parts[1]))
            {
                return parts[0];
            }

            return format == UnitFormat.Style2 ? parts[0] + parts[1] : parts[0] + " " + parts[1];
        }

        public string Format(double value, UnitFormat format)
        {
            return Format(FormatParts(value), format);
        }

        /// <summary>
        /// The number and the unit symbol, in that order.
        /// </summary>
        public string[] FormatParts(double value)
        {
            return new[] { FormatValue(value), FormatUnit(Unit) };
        }

        /// <summary>
        /// The number alone, rounded half away from zero; a value that rounds to zero has no
        /// minus sign.
        /// </summary>
        public string FormatValue(double value)
        {
            var rounded = Math.Round(value, decimalPlaces, MidpointRounding.AwayFromZero);
            if (rounded == 0)
            {
                rounded = 0;
            }

            return rounded.ToString(numberFormat, CultureInfo.InvariantCulture);
        }
    }
}
