/*
 * Turns a count of seconds into display text. Format rejects NaN and infinity, takes the magnitude
 * and picks a layout helper by style, then adds the minus sign itself, so every helper sees only
 * non-negative values. The helpers cut values down with casts or Floor rather than rounding. They
 * share no state and can be called in any order. Two styles return before the sign step: the
 * countdown works on the signed value, and the signed style writes its own + or -.
 */
using System;
using System.Globalization;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Writes a number of seconds as text in one of the <see cref="TimeFormat"/> styles. Values
    /// are truncated to whole seconds (tenths for the styles that show them), negative values get
    /// a leading "-", and NaN or infinity gives "--:--".
    /// </summary>
    public static class TimeFormatter
    {
        public const string InvalidTime = "--:--";

        public static string Format(double seconds, TimeFormat format = TimeFormat.Style1)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
            {
                return InvalidTime;
            }

            var negative = seconds < 0;
            // Helpers get the magnitude and the sign is put back at the end, so -75 in Style3
            // becomes "1:15" and then "-1:15".
            var abs = Math.Abs(seconds);
            string text;
            // Style1 and any style without a case here fall to the default H:MM:SS layout.
            switch (format)
            {
                case TimeFormat.Style2:
                    text = HoursMinutes(abs);
                    break;
                case TimeFormat.Style3:
                    text = MinutesSeconds(abs, false);
                    break;
                // Works on the signed value and returns before the sign step, so Ceiling alone
                // sets the sign: 2.1 prints "3" and -2.5 prints "-2".
                case TimeFormat.Style4:
                    // A countdown shows the second it is in, so it rounds up.
                    return ((long)Math.Ceiling(seconds)).ToString(CultureInfo.InvariantCulture);
                case TimeFormat.Style5:
                    text = MinutesSecondsTenths(abs);
                    break;
                case TimeFormat.Style6:
                    // Pads both hours and minutes to two digits and drops the seconds; hours are
                    // not wrapped at 24, so 90000 s is 1500 minutes and shows "25:00".
                    var minutesOfDay = (long)(abs / 60);
                    text = string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", minutesOfDay / 60, minutesOfDay % 60);
                    break;
                case TimeFormat.Style12:
                    // Always signed and skips the zero check, so 0 gives "+0:00" and -0.5 gives
                    // "-0:00".
                    return (negative ? "-" : "+") + MinutesSeconds(abs, false);
                case TimeFormat.Style13:
                    // Under a minute only seconds with one decimal show: 12.37 floors to 12.3 and
                    // gives "12.3". From 60 on the layout is M:SS.t, so 60 gives "1:00.0".
                    text = abs < 60 ? Tenths(abs).ToString("0.0", CultureInfo.InvariantCulture) : MinutesSecondsTenths(abs);
                    break;
                case TimeFormat.Style14:
                    text = DaysHoursMinutesSeconds(abs);
                    break;
                case TimeFormat.Style15:
                    text = MinutesSeconds(abs, true);
                    break;
                case TimeFormat.Style16:
                    // Hours appear only from a full hour: 3599 gives "59:59" and 3600 gives
                    // "1:00:00".
                    text = abs >= 3600 ? HoursMinutesSeconds(abs) : MinutesSeconds(abs, false);
                    break;
                default:
                    text = HoursMinutesSeconds(abs);
                    break;
            }

            // For example, -0.04 in Style5 shows "0:00.0" and keeps no sign, while -0.1 shows
            // "-0:00.1".
            return negative && HasNonZeroDigit(text) ? "-" + text : text;
        }

        /// <summary>
        /// A value that shows as zero gets no minus sign.
        /// </summary>
        private static bool HasNonZeroDigit(string text)
        {
            // Only the digits 1 to 9 count, so letters such as "min", "h" or "d" and any zeros
            // never make the text count as non-zero.
            foreach (var c in text)
            {
                if (c >= '1' && c <= '9')
                {
                    return true;
                }
            }

            return false;
        }

        private static double Tenths(double seconds)
        {
            // Floors to one decimal rather than rounding: 12.37 becomes 123.7, then 123, then
            // 12.3.
            return Math.Floor(seconds * 10) / 10;
        }

        private static string HoursMinutesSeconds(double seconds)
        {
            var total = (long)seconds;
            // Hours are neither padded nor wrapped at 24: 3725 gives "1:02:05" and 90000 gives
            // "25:00:00".
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", total / 3600, total / 60 % 60, total % 60);
        }

        private static string MinutesSeconds(double seconds, bool padMinutes)
        {
            var total = (long)seconds;
            // Minutes are not wrapped at 60: 3725 gives "62:05". With padMinutes, 65 gives "01:05"
            // instead of "1:05".
            return string.Format(CultureInfo.InvariantCulture, padMinutes ? "{0:00}:{1:00}" : "{0}:{1:00}", total / 60, total % 60);
        }

        private static string MinutesSecondsTenths(double seconds)
        {
            // Seconds and the tenth digit both come from this one floored count, so they always
            // agree: 75.96 gives 759 tenths, 75 whole seconds and "1:15.9".
            var tenths = (long)Math.Floor(seconds * 10);
            var total = tenths / 10;
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}.{2}", total / 60, total % 60, tenths % 10);
        }

        private static string HoursMinutes(double seconds)
        {
            var minutes = (long)(seconds / 60);
            // Under an hour only minutes show, with seconds dropped: 2700 gives "45 min" and 59
            // gives "0 min". 5400 is 90 minutes and gives "1 h 30 min".
            if (minutes < 60)
            {
                return minutes.ToString(CultureInfo.InvariantCulture) + " min";
            }

            return string.Format(CultureInfo.InvariantCulture, "{0} h {1:00} min", minutes / 60, minutes % 60);
        }

        private static string DaysHoursMinutesSeconds(double seconds)
        {
            var total = (long)seconds;
            var days = total / 86400;
            var clock = string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", total / 3600 % 24, total / 60 % 60, total % 60);
            // The day prefix appears only from one full day, and the clock wraps at 24 hours:
            // 90061 gives "1d 01:01:01", while anything under a day gives padded "HH:MM:SS".
            return days > 0 ? days.ToString(CultureInfo.InvariantCulture) + "d " + clock : clock;
        }
    }
}
