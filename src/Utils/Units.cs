/*
 * Turns measurements given in base units (meters, joules, meters per second, kilograms, bytes,
 * minutes per kilometer) into display text for a chosen unit system. Most quantities have shared
 * static UnitFormatter instances. A *Parts method converts with UnitConverter, picks a formatter
 * and returns its string pieces; a *Value method returns only the number text; the plain method
 * joins the pieces with UnitFormatter.Format in Style1. Distance, energy and memory switch to a
 * larger unit once the absolute value reaches a bound. Any UnitSystem other than Metric or English
 * makes the system-dependent methods return null.
 */
using System;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.Utils
{
    public static class Units
    {
        public const string NA = "N/A";

        public static readonly UnitFormatter PercentFormatter = new UnitFormatter(Unit.Percent);

        public static readonly UnitFormatter CentiMetersFormatter = new UnitFormatter(Unit.Centimeter);
        public static readonly UnitFormatter MetersFormatter = new UnitFormatter(Unit.Meter);
        /// <summary>
        /// The kilometre formatter, like the mile formatter below, is built with 2 and
        /// DecimalPlacesFormat.Fixed, while the meter and feet formatters take only the unit.
        /// </summary>
        public static readonly UnitFormatter KilometresFormatter = new UnitFormatter(Unit.Kilometer, 2, DecimalPlacesFormat.Fixed);
        /// <summary>
        /// One kilometer expressed in meters; metric distances whose absolute value is below it
        /// stay in meters. Example: 999 m uses MetersFormatter, while 1500 m becomes 1.5 km for
        /// KilometresFormatter.
        /// </summary>
        private static readonly double MetersBound = UnitConverter.ConvertLength(1, Unit.Kilometer, Unit.Meter);

        public static readonly UnitFormatter InchFormatter = new UnitFormatter(Unit.Inch);
        public static readonly UnitFormatter FeetsFormatter = new UnitFormatter(Unit.Feet);
        public static readonly UnitFormatter MilesFormatter = new UnitFormatter(Unit.Mile, 2, DecimalPlacesFormat.Fixed);
        /// <summary>
        /// Compared with the distance after conversion to feet, not with meters. Example with
        /// standard factors: 300 m is about 984 ft and stays in feet, while 400 m is about 1312 ft
        /// and becomes about 0.25 mi.
        /// </summary>
        private const double FeetsBound = 1000;

        public static readonly UnitFormatter JoulesFormatter = new UnitFormatter(Unit.Joule);
        public static readonly UnitFormatter KilojoulesFormatter = new UnitFormatter(Unit.Kilojoule);
        /// <summary>
        /// One kilojoule in joules; energies below it in absolute value are shown in joules.
        /// </summary>
        private static readonly double JoulesBound = UnitConverter.ConvertEnergy(1, Unit.Kilojoule, Unit.Joule);

        public static readonly UnitFormatter KilometersPerHourFormatter = new UnitFormatter(Unit.KilometersPerHour, 1);
        public static readonly UnitFormatter MilesPerHourFormatter = new UnitFormatter(Unit.MilesPerHour, 1);

        /// <summary>
        /// Weights use 1 with DecimalPlacesFormat.Floating, where distances use Fixed.
        /// </summary>
        public static readonly UnitFormatter KilogramsFormatter = new UnitFormatter(Unit.Kilogram, 1, DecimalPlacesFormat.Floating);
        public static readonly UnitFormatter PoundsFormatter = new UnitFormatter(Unit.Pound, 1, DecimalPlacesFormat.Floating);

        public static readonly UnitFormatter WattsFormatter = new UnitFormatter(Unit.Watt);
        public static readonly UnitFormatter WattKgFormatter = new UnitFormatter(Unit.WattPerKg, 1);
        /// <summary>
        /// FormatWkgValue switches to this formatter, which gets no second argument, from 10
        /// upward; FormatWkgParts and FormatWkg use only WattKgFormatter.
        /// </summary>
        public static readonly UnitFormatter WattKgAbove10Formatter = new UnitFormatter(Unit.WattPerKg);

        public static readonly UnitFormatter BeatsPerMinuteFormatter = new UnitFormatter(Unit.BeatsPerMinute);
        public static readonly UnitFormatter RevolutionsPerMinuteFormatter = new UnitFormatter(Unit.RevolutionsPerMinute);
        public static readonly UnitFormatter StepsPerMinuteFormatter = new UnitFormatter(Unit.StepsPerMinute);
        public static readonly UnitFormatter SlopeFormatter = new UnitFormatter(Unit.Percent, 1);

        public static readonly UnitFormatter BytesFormatter = new UnitFormatter (Unit.Byte);
        public static readonly UnitFormatter KilobytesFormatter = new UnitFormatter(Unit.Kilobyte);
        public static readonly UnitFormatter MegabytesFormatter = new UnitFormatter(Unit.Megabyte, 1);
        public static readonly UnitFormatter GigabytesFormatter = new UnitFormatter(Unit.Gigabyte, 2);
        /// <summary>
        /// These three bounds are one kilobyte, one megabyte and one gigabyte, each expressed in
        /// bytes, so FormatMemoryParts compares every tier against the same byte input.
        /// </summary>
        private static readonly double BytesBound = UnitConverter.ConvertInformation(1, Unit.Kilobyte, Unit.Byte);
        private static readonly double KilobytesBound = UnitConverter.ConvertInformation(1, Unit.Megabyte, Unit.Byte);
        private static readonly double MegabytesBound = UnitConverter.ConvertInformation(1, Unit.Gigabyte, Unit.Byte);

        /// <summary>
        /// Extension form for distances. Metric picks meters or kilometers at MetersBound; English
        /// converts to feet and picks feet or miles at FeetsBound. Both checks use the absolute
        /// value, so negative distances switch at the same size.
        /// </summary>
        public static string[] FormatDistanceParts(this double meters, UnitSystem unitSystem)
        {
            if (unitSystem == UnitSystem.Metric)
            {
                if (Math.Abs(meters) < MetersBound)
                {
                    return MetersFormatter.FormatParts(meters);
                }

                var kilometers = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);

                return KilometresFormatter.FormatParts(kilometers);
            }

            if (unitSystem == UnitSystem.English)
            {
                // Feet are computed only to test the bound; miles are converted again from the
                // original meters, not from feet.
                var feets = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

                if (Math.Abs(feets) < FeetsBound)
                {
                    return FeetsFormatter.FormatParts(feets);
                }

                var miles = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);

                return MilesFormatter.FormatParts(miles);
            }

            // Null for any other unit system; FormatDistance passes that null on to
            // UnitFormatter.Format.
            return null;
        }

        /// <summary>
        /// Variant where callers supply the kilometer and mile formatters: the short one is used
        /// below 10 units and the long one from 10 up. The meter and feet paths match the extension
        /// overload.
        /// </summary>
        public static string[] FormatDistanceParts(double meters, UnitSystem unitSystem, UnitFormatter kilometersLong, UnitFormatter kilometersShort, UnitFormatter milesLong, UnitFormatter milesShort)
        {
            if (unitSystem == UnitSystem.Metric)
            {
                if (Math.Abs(meters) < MetersBound)
                {
                    return MetersFormatter.FormatParts(meters);
                }

                var kilometers = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);

                // The 10 split uses the signed value, unlike the MetersBound check, so negative
                // distances of any size take kilometersShort. Example: 9.99 km goes to
                // kilometersShort, 10 km to kilometersLong.
                return kilometers < 10 ? kilometersShort.FormatParts(kilometers) : kilometersLong.FormatParts(kilometers);
            }

            if (unitSystem == UnitSystem.English)
            {
                var feets = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

                if (Math.Abs(feets) < FeetsBound)
                {
                    return FeetsFormatter.FormatParts(feets);
                }

                var miles = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);

                // Same split in miles: 6 mi uses milesShort, 12 mi uses milesLong.
                return miles < 10 ? milesShort.FormatParts(miles) : milesLong.FormatParts(miles);
            }

            return null;
        }

        public static string FormatDistance(double meters, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatDistanceParts(meters, unitSystem), UnitFormat.Style1);
        }

        /// <summary>
        /// Joules below JoulesBound in absolute value stay in joules; otherwise they are converted
        /// to kilojoules, e.g. 2500 J becomes 2.5 kJ with a standard factor.
        /// </summary>
        public static string[] FormatEnergyParts(double joules)
        {
            if (Math.Abs(joules) < JoulesBound)
            {
                return JoulesFormatter.FormatParts(joules);
            }

            var kilojoules = UnitConverter.ConvertEnergy(joules, Unit.Joule, Unit.Kilojoule);

            return KilojoulesFormatter.FormatParts(kilojoules);
        }

        public static string FormatEnergy(double joules)
        {
            return UnitFormatter.Format(FormatEnergyParts(joules), UnitFormat.Style1);
        }

        /// <summary>
        /// Climbs never switch unit: a 2000 m climb stays in meters (or about 6562 ft), unlike
        /// FormatDistanceParts.
        /// </summary>
        public static string[] FormatClimbParts(double meters, UnitSystem unitSystem)
        {
            if (unitSystem == UnitSystem.Metric)
            {
                return MetersFormatter.FormatParts(meters);
            }

            if (unitSystem == UnitSystem.English)
            {
                var feets = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

                return FeetsFormatter.FormatParts(feets);
            }

            return null;
        }

        public static string FormatClimb(double meters, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatClimbParts(meters, unitSystem), UnitFormat.Style1);
        }

        /// <summary>
        /// Input is meters per second; 10 m/s converts to 36 km/h, or about 22.4 mph with standard
        /// factors.
        /// </summary>
        public static string[] FormatSpeedParts(double metersPerSecond, UnitSystem unitSystem)
        {
            if (unitSystem == UnitSystem.Metric)
            {
                var kilometersPerHour = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);

                return KilometersPerHourFormatter.FormatParts(kilometersPerHour);
            }

            if (unitSystem == UnitSystem.English)
            {
                var milesPerHour = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);

                return MilesPerHourFormatter.FormatParts(milesPerHour);
            }

            return null;
        }

        /// <summary>
        /// Extension that returns only the number text for the same conversion, with no unit part.
        /// </summary>
        public static string FormatSpeedValue(this double metersPerSecond, UnitSystem unitSystem)
        {
            if (unitSystem == UnitSystem.Metric)
            {
                var kilometersPerHour = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);

                return KilometersPerHourFormatter.FormatValue(kilometersPerHour);
            }

            if (unitSystem == UnitSystem.English)
            {
                var milesPerHour = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);

                return MilesPerHourFormatter.FormatValue(milesPerHour);
            }

            return null;
        }

        public static string FormatSpeed(double metersPerSecond, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatSpeedParts(metersPerSecond, unitSystem), UnitFormat.Style1);
        }

        /// <summary>
        /// Input is kilograms; English converts to pounds, e.g. 70 kg is about 154.3 lb.
        /// </summary>
        public static string[] FormatWeightParts(double kilograms, UnitSystem unitSystem)
        {
            if (unitSystem == UnitSystem.Metric)
            {
                return KilogramsFormatter.FormatParts(kilograms);
            }

            if (unitSystem == UnitSystem.English)
            {
                var pounds = UnitConverter.ConvertMass(kilograms, Unit.Kilogram, Unit.Pound);

                return PoundsFormatter.FormatParts(pounds);
            }

            return null;
        }

        public static string FormatWeight(double kilograms, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatWeightParts(kilograms, unitSystem), UnitFormat.Style1);
        }

        /// <summary>
        /// Input is meters, but the output is centimeters or inches, e.g. 1.8 m becomes 180 cm or
        /// about 70.9 in.
        /// </summary>
        public static string[] FormatHeightParts(double meters, UnitSystem unitSystem)
        {
            if (unitSystem == UnitSystem.Metric)
            {
                var centimeters = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Centimeter);

                return CentiMetersFormatter.FormatParts(centimeters);
            }

            if (unitSystem == UnitSystem.English)
            {
                var inches = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Inch);

                return InchFormatter.FormatParts(inches);
            }

            return null;
        }

        public static string FormatHeight(double meters, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatHeightParts(meters, unitSystem), UnitFormat.Style1);
        }

        /// <summary>
        /// Power, slope, heart rate, cadence, steps per minute and FTP take the value unchanged,
        /// with no unit system, and only pick the matching formatter.
        /// </summary>
        public static string[] FormatPowerParts(double watts)
        {
            return WattsFormatter.FormatParts(watts);
        }

        public static string FormatPowerValue(double watts)
        {
            return WattsFormatter.FormatValue(watts);
        }

        public static string FormatPower(double watts)
        {
            return UnitFormatter.Format(FormatPowerParts(watts), UnitFormat.Style1);
        }

        public static string[] FormatSlopeParts(double slope)
        {
            return SlopeFormatter.FormatParts(slope);
        }

        public static string FormatSlope(double slope)
        {
            return UnitFormatter.Format(FormatSlopeParts(slope), UnitFormat.Style1);
        }

        public static string[] FormatHeartRateParts(double beatsPerMinute)
        {
            return BeatsPerMinuteFormatter.FormatParts(beatsPerMinute);
        }

        public static string FormatHeartRateValue(double beatsPerMinute)
        {
            return BeatsPerMinuteFormatter.FormatValue(beatsPerMinute);
        }

        public static string FormatHeartRate(double beatsPerMinute)
        {
            return UnitFormatter.Format(FormatHeartRateParts(beatsPerMinute), UnitFormat.Style1);
        }

        public static string[] FormatCadenceParts(double revolutionsPerMinute)
        {
            return RevolutionsPerMinuteFormatter.FormatParts(revolutionsPerMinute);
        }

        public static string FormatCadenceValue(double revolutionsPerMinute)
        {
            return RevolutionsPerMinuteFormatter.FormatValue(revolutionsPerMinute);
        }

        public static string FormatCadence(double revolutionsPerMinute)
        {
            return UnitFormatter.Format(FormatCadenceParts(revolutionsPerMinute), UnitFormat.Style1);
        }

        public static string[] FormatStepsPerMinuteParts(double stepsPerMinute)
        {
            return StepsPerMinuteFormatter.FormatParts(stepsPerMinute);
        }

        public static string FormatStepsPerMinuteValue(double stepsPerMinute)
        {
            return StepsPerMinuteFormatter.FormatValue(stepsPerMinute);
        }

        public static string FormatStepsPerMinute(double stepsPerMinute)
        {
            return UnitFormatter.Format(FormatStepsPerMinuteParts(stepsPerMinute), UnitFormat.Style1);
        }

        /// <summary>
        /// Builds the parts by hand because pace text comes from TimeFormatter, not a
        /// UnitFormatter. The value string is paired with the unit label of
        /// Unit.MinutesPerKilometer or Unit.MinutesPerMile.
        /// </summary>
        public static string[] FormatPaceParts(double minutesPerKilometer, UnitSystem unitSystem)
        {
            var value = FormatPaceValue(minutesPerKilometer, unitSystem);

            if (unitSystem == UnitSystem.Metric)
            {
                return new[] {value, UnitFormatter.FormatUnit(Unit.MinutesPerKilometer)};
            }

            if (unitSystem == UnitSystem.English)
            {
                return new[] {value, UnitFormatter.FormatUnit(Unit.MinutesPerMile)};
            }

            return null;
        }

        /// <summary>
        /// Pace arrives in minutes per kilometer and is multiplied by 60 to give seconds for
        /// TimeFormatter. Example: 5 min/km gives 300 s; in English mode it first becomes about
        /// 8.05 min/mile, so about 483 s.
        /// </summary>
        public static string FormatPaceValue(double minutesPerKilometer, UnitSystem unitSystem)
        {
            if (unitSystem == UnitSystem.Metric)
            {
                return TimeFormatter.Format(minutesPerKilometer * 60, TimeFormat.Style3);
            }

            if (unitSystem == UnitSystem.English)
            {
                return TimeFormatter.Format(UnitConverter.ConvertPace(minutesPerKilometer, Unit.MinutesPerKilometer, Unit.MinutesPerMile) * 60,
                    TimeFormat.Style3);
            }

            return null;
        }

        public static string FormatPace(double minutesPerKilometer, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatPaceParts(minutesPerKilometer, unitSystem), UnitFormat.Style1);
        }

        /// <summary>
        /// Walks up the tiers while the absolute size stays under each bound: under one kilobyte it
        /// shows bytes, under one megabyte kilobytes, under one gigabyte megabytes, and gigabytes
        /// beyond that. Half a megabyte, for instance, passes BytesBound but not KilobytesBound, so
        /// it is shown in kilobytes.
        /// </summary>
        public static string[] FormatMemoryParts(double bytes)
        {
            if (Math.Abs(bytes) < BytesBound)
            {
                return BytesFormatter.FormatParts(bytes);
            }

            if (Math.Abs(bytes) < KilobytesBound)
            {
                var kilobytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Kilobyte);

                return KilobytesFormatter.FormatParts(kilobytes);
            }

            if (Math.Abs(bytes) < MegabytesBound)
            {
                var megabytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte);

                return MegabytesFormatter.FormatParts(megabytes);
            }

            var gigabytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte);

            return GigabytesFormatter.FormatParts(gigabytes);
        }

        public static string FormatMemory(double bytes)
        {
            return UnitFormatter.Format(FormatMemoryParts(bytes), UnitFormat.Style1);
        }

        /// <summary>
        /// Pairs the zone label with the unit label of Unit.One, so zones fit the same two-part
        /// shape as other values.
        /// </summary>
        public static string[] FormatZoneParts(int zoneIndex)
        {
            return new[] {FormatZone(zoneIndex), UnitFormatter.FormatUnit(Unit.One)};
        }

        public static string FormatZone(int zoneIndex)
        {
            // Zone indexes are zero-based: 0 displays as Z1 and 4 as Z5. No range check is made,
            // so -1 gives Z0.
            return $"Z{zoneIndex + 1}";
        }

        public static readonly UnitFormatter FtpFormatter = new UnitFormatter(Unit.PercentFtp);

        public static string[] FormatFtpParts(double ftpPercent)
        {
            return FtpFormatter.FormatParts(ftpPercent);
        }

        public static string FormatFtpValue(double ftpPercent)
        {
            return FtpFormatter.FormatValue(ftpPercent);
        }

        public static string FormatFtp(double ftpPercent)
        {
            return UnitFormatter.Format(FormatFtpParts(ftpPercent), UnitFormat.Style1);
        }

        public static readonly UnitFormatter TssFormatter = new UnitFormatter(Unit.Tss);

        public static string[] FormatWkgParts(double wkgValue)
        {
            return WattKgFormatter.FormatParts(wkgValue);
        }

        public static string FormatWkgValue(double wkgValue)
        {
            // At exactly 10 the Above10 formatter is used; 9.99 uses WattKgFormatter.
            return wkgValue >= 10 ? WattKgAbove10Formatter.FormatValue(wkgValue) : WattKgFormatter.FormatValue(wkgValue);
        }

        public static string FormatWkg(double wkgValue)
        {
            return UnitFormatter.Format(FormatWkgParts(wkgValue), UnitFormat.Style1);
        }
    }
}
