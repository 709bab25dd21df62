/*
 * Static helpers that read values out of loosely typed parsed JSON, where an object is an
 * IDictionary<string, object> and an array is an IList<object>. The Get* readers share one path:
 * GetValue finds the raw value, GetParsedValue substitutes a default when it is missing or null,
 * and a Parse* function converts it with invariant culture. The *Nullable readers go through
 * ConvertToNullable, and ParseList and ParseToSortedSet map whole arrays while dropping null
 * results. Format and FormatArray go the other way and turn values into text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Api
{
	public static class JsonConvertor
	{
		/// <summary>
		/// Invariant culture keeps number text independent of the device locale, so 1.5 becomes
		/// "1.5" and never "1,5".
		/// </summary>
		public static string Format(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Values are joined as they are, without quoting: {1, 2} gives "[1,2]", {"a", "b"} gives
		/// "[a,b]", an empty sequence gives "[]" and null gives null.
		/// </summary>
		public static string FormatArray<T>(IEnumerable<T> values)
		{
			if (values == null)
			{
				return null;
			}
			var commaSeparated = string.Join(",", values.Select(v => Format(v)));
			return "[" + commaSeparated + "]";
		}

		/// <summary>
		/// Returns null for a null dictionary, a missing key or a stored null, so callers cannot
		/// tell these three cases apart.
		/// </summary>
		public static object GetValue(IDictionary<string, object> json, string key)
		{
			return json != null && json.TryGetValue(key, out var value) ? value : null;
		}

		public static IDictionary<string, object> GetJsonObject(IDictionary<string, object> json, string key)
		{
			var obj = GetValue(json, key);
			// A value of another JSON type, such as an array or a string, yields null here rather
			// than throwing.
			return obj as IDictionary<string, object>;
		}

		public static IList<object> GetJsonArray(IDictionary<string, object> json, string key)
		{
			var obj = GetValue(json, key);
			return obj as IList<object>;
		}

		public static string GetString(IDictionary<string, object> json, string key, string defVal = null)
		{
			return GetParsedValue(json, key, v => v.ToString(), defVal);
		}

		/// <summary>
		/// Convert.ToInt32 rounds a fractional double to even, so 2.5 gives 2 and 3.5 gives 4; an
		/// out-of-range value throws OverflowException and unparsable text throws FormatException.
		/// </summary>
		public static int ParseInt(object value)
		{
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public static int GetInt(IDictionary<string, object> json, string key, int defVal = 0)
		{
			return GetParsedValue(json, key, ParseInt, defVal);
		}

		public static int? GetIntNullable(IDictionary<string, object> json, string key)
		{
			return ConvertToNullable(json, key, ParseInt);
		}

		public static long ParseLong(object value)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}

		public static long GetLong(IDictionary<string, object> json, string key, long defVal = 0)
		{
			return GetParsedValue(json, key, ParseLong, defVal);
		}

		public static ulong ParseUnsignedLong(object value)
		{
			return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
		}

		public static ulong GetUnsignedLong(IDictionary<string, object> json, string key, ulong defVal = 0)
		{
			return GetParsedValue(json, key, ParseUnsignedLong, defVal);
		}

		public static double ParseDouble(object value)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public static double GetDouble(IDictionary<string, object> json, string key, double defVal = 0)
		{
			return GetParsedValue(json, key, ParseDouble, defVal);
		}

		public static double? GetDoubleNullable(IDictionary<string, object> json, string key)
		{
			return ConvertToNullable(json, key, ParseDouble);
		}

		public static float ParseFloat(object value)
		{
			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public static float GetFloat(IDictionary<string, object> json, string key, float defVal = 0)
		{
			return GetParsedValue(json, key, ParseFloat, defVal);
		}

		public static float? GetFloatNullable(IDictionary<string, object> json, string key)
		{
			return ConvertToNullable(json, key, ParseFloat);
		}

		public static bool ParseBool(object value)
		{
			return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		public static bool GetBool(IDictionary<string, object> json, string key, bool defVal = false)
		{
			return GetParsedValue(json, key, ParseBool, defVal);
		}

		public static bool? GetBoolNullable(IDictionary<string, object> json, string key)
		{
			return ConvertToNullable(json, key, ParseBool);
		}

		public static DateTime GetDateTimeUtc(IDictionary<string, object> json, string key, DateTime defVal = new DateTime())
		{
			return GetParsedValue(json, key, DateTimeUtils.ParseDateTimeUtc, defVal);
		}

		public static DateTime GetDate(IDictionary<string, object> json, string key, DateTime defVal = new DateTime())
		{
			return GetParsedValue(json, key, DateTimeUtils.ParseDate, defVal);
		}

		/// <summary>
		/// A null array gives an empty list. Each element is cast to J in the foreach, so an
		/// element of another type throws InvalidCastException, and results that are null are left
		/// out.
		/// </summary>
		public static List<T> ParseList<J, T>(IEnumerable<object> jsonArray, Func<J, T> parseFunc)
		{
			if (jsonArray == null)
			{
				return new List<T>(0);
			}

			var jsons = jsonArray.ToArray();
			var values = new List<T>(jsons.Length);
			foreach (J json in jsons)
			{
				var val = parseFunc(json);
				if (val != null)
				{
					values.Add(val);
				}
			}
			return values;
		}

		public static List<T> ParseList<T>(IEnumerable<object> jsonArray, Func<IDictionary<string, object>, T> parseFunc)
		{
			return ParseList<IDictionary<string, object>, T>(jsonArray, parseFunc);
		}

		/// <summary>
		/// With comparer null the set uses the default comparer, and results the comparer treats as
		/// equal collapse into one entry.
		/// </summary>
		public static SortedSet<TTargetType> ParseToSortedSet<TSourceType, TTargetType>(IEnumerable<TSourceType> jsonArray, Func<TSourceType, TTargetType> parseFunc, IComparer<TTargetType> comparer = null)
		{
			if (jsonArray == null)
			{
				return new SortedSet<TTargetType>();
			}

			var jsons = jsonArray.ToArray();
			var values = new SortedSet<TTargetType>(comparer);
			foreach (var json in jsons)
			{
				var val = parseFunc(json);
				if (val != null)
				{
					values.Add(val);
				}
			}
			return values;
		}

		/// <summary>
		/// A missing or null value yields defVal without calling parseFunc; a value that is present
		/// but unconvertible still throws from parseFunc.
		/// </summary>
		private static T GetParsedValue<T>(IDictionary<string, object> json, string key, Func<object, T> parseFunc, T defVal = default(T))
		{
			var value = GetValue(json, key);
			if (value == null)
			{
				return defVal;
			}
			return parseFunc(value);
		}

		/// <summary>
		/// The value is first read as text: empty text, or "null" in any letter case after trimming
		/// (for example " NULL "), gives null, and anything else goes through parseFunc.
		/// </summary>
		public static T? ConvertToNullable<T>(IDictionary<string, object> json, string key, Func<object, T> parseFunc) where T : struct
		{
			var element = GetString(json, key);
			if (string.IsNullOrEmpty(element))
				return null;
			element = element.Trim();
			if (element.Equals("null", StringComparison.InvariantCultureIgnoreCase))
				return null;
			return GetParsedValue(json, key, parseFunc);
		}
	}
}
