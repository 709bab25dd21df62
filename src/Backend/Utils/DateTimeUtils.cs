/*
 * Converts between DateTime values, Unix epoch seconds and fixed invariant-culture text formats,
 * with UtcNow as the shared clock.
 */
using System;
using System.Globalization;

namespace Sydenor.Backend.Utils
{
	internal static class DateTimeUtils
	{
		public static DateTime Now => DateTime.UtcNow;

		public static long UnixTimestamp => ToUnixTimestamp(Now);
		public static double UnixTime => ToUnixTime(Now);
		private const string DateFormat = "yyyy-MM-dd";
		private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
		private const string ActivityRecordDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

		public static long ToUnixTimestamp(this DateTime target)
		{
			// Convert.ToInt64 rounds to the nearest second, with halves going to even, instead of
			// truncating: 2.5 s becomes 2 and 3.5 s becomes 4.
			return Convert.ToInt64(ToUnixTime(target));
		}

		public static double ToUnixTime(DateTime target)
		{
			var origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// ToUniversalTime treats Unspecified values as local time, so only values of Kind Utc
			// pass through unshifted.
			return (target.ToUniversalTime() - origin).TotalSeconds;
		}

		/// <summary>
		/// Se also <see cref="SafeParseExact"/>.
		/// </summary>
		public static DateTime ParseDateTimeUtc(object value)
		{
			// The parsed wall-clock time is labelled UTC without any shift, so the text is taken
			// to be in UTC already.
			return DateTime.SpecifyKind(
				DateTime.ParseExact(value.ToString(), DateTimeFormat, CultureInfo.InvariantCulture),
				DateTimeKind.Utc);
		}

		public static string FormatDateTimeUtc(DateTime? value)
		{
			return value?.ToUniversalTime().ToString(DateTimeFormat, CultureInfo.InvariantCulture);
		}

		public static string FormatDateUtc(this DateTime value)
		{
			return value.ToUniversalTime().ToString(DateFormat, CultureInfo.InvariantCulture);
		}

		public static string FormatActivityRecordDateTimeUtc(DateTime? value)
		{
			return value?.ToUniversalTime().ToString(ActivityRecordDateTimeFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Se also <see cref="SafeParseExact"/>.
		/// </summary>
		public static DateTime ParseDate(object value)
		{
			// The date is labelled Unspecified, not UTC, unlike in ParseDateTimeUtc.
			return DateTime.SpecifyKind(
				DateTime.ParseExact(value.ToString(), DateFormat, CultureInfo.InvariantCulture),
				DateTimeKind.Unspecified);
		}

		public static DateTime? SafeParseExact(string dateTime, string format, CultureInfo cultureInfo,
			DateTimeStyles style = DateTimeStyles.None)
		{
			try
			{
				return DateTime.ParseExact(dateTime, format, cultureInfo, style);
			}
			catch
			{
				// Any parse failure, including a null string or a format mismatch, yields null
				// instead of an exception.
				return null;
			}
		}
	}
}
