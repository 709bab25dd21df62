/*
 * Exposes the JsonConvertor readers as extension methods, so a parsed object or array can be read
 * with calls like json.GetJsonObject(key).GetString(name). Every method passes its arguments
 * unchanged to the JsonConvertor method of the same name. Defaults and type conversion therefore
 * live in one place, and the two call styles cannot drift apart.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// The <see cref="JsonConvertor"/> readers as extension methods on parsed JSON, with the same
    /// rules: a missing key or JSON null gives the default.
    /// </summary>
    public static class JsonConvertorExtension
    {
        public static IDictionary<string, object> GetJsonObject(this IDictionary<string, object> json, string key)
        {
            return JsonConvertor.GetJsonObject(json, key);
        }

        public static IList<object> GetJsonArray(this IDictionary<string, object> json, string key)
        {
            return JsonConvertor.GetJsonArray(json, key);
        }

        public static string GetString(this IDictionary<string, object> json, string key, string defVal = null)
        {
            return JsonConvertor.GetString(json, key, defVal);
        }

        public static int GetInt(this IDictionary<string, object> json, string key, int defVal = 0)
        {
            return JsonConvertor.GetInt(json, key, defVal);
        }

        /// <summary>
        /// This method takes no default parameter, so a caller can tell an absent value (null) from
        /// a stored zero, which GetInt cannot do.
        /// </summary>
        public static int? GetIntNullable(this IDictionary<string, object> json, string key)
        {
            return JsonConvertor.GetIntNullable(json, key);
        }

        public static long GetLong(this IDictionary<string, object> json, string key, long defVal = 0)
        {
            return JsonConvertor.GetLong(json, key, defVal);
        }

        public static ulong GetUnsignedLong(this IDictionary<string, object> json, string key, ulong defVal = 0)
        {
            return JsonConvertor.GetUnsignedLong(json, key, defVal);
        }

        public static float GetFloat(this IDictionary<string, object> json, string key, float defVal = 0)
        {
            return JsonConvertor.GetFloat(json, key, defVal);
        }

        public static bool GetBool(this IDictionary<string, object> json, string key, bool defVal = false)
        {
            return JsonConvertor.GetBool(json, key, defVal);
        }

        /// <summary>
        /// DateTime has no compile-time constant, so the default is written as new DateTime(),
        /// which is DateTime.MinValue.
        /// </summary>
        public static DateTime GetDateTimeUtc(this IDictionary<string, object> json, string key, DateTime defVal = new DateTime())
        {
            return JsonConvertor.GetDateTimeUtc(json, key, defVal);
        }

        /// <summary>
        /// This extends IEnumerable&lt;object&gt; rather than the dictionary, so it chains straight
        /// onto GetJsonArray. parseFunc is called with JSON objects.
        /// </summary>
        public static List<T> ParseList<T>(this IEnumerable<object> jsonArray, Func<IDictionary<string, object>, T> parseFunc)
        {
            return JsonConvertor.ParseList(jsonArray, parseFunc);
        }
    }
}
