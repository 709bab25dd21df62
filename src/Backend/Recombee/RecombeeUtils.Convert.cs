using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Sydenor.Backend.Recombee
{
    public static partial class RecombeeUtils
    {
        /// <summary>
        /// Converts a value of a recommendation to a property's type: JSON tokens by their
        /// content, lists to string sequences, numbers to timestamps as Unix seconds, strings to
        /// timestamps as ISO 8601, everything else with invariant culture. Null stays null.
        /// </summary>
        private static object ConvertType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is JToken token)
            {
                return token.Type == JTokenType.Null ? null : token.ToObject(type);
            }
            if (type == typeof(IEnumerable<string>) && value is IEnumerable items && !(value is string))
            {
                return items.Cast<object>().Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)).ToList();
            }
            if (type == typeof(DateTime))
            {
                return value is string text
                    ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                    : DateTimeOffset.FromUnixTimeMilliseconds((long)(Convert.ToDouble(value, CultureInfo.InvariantCulture) * 1000)).UtcDateTime;
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
