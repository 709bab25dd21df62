using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Checks and conversions for the named values of an enum type.
    /// </summary>
    public static class EnumUtils<T> where T : struct, Enum
    {
        /// <summary>
        /// Every named value, in the order of their numbers.
        /// </summary>
        public static T[] GetValues()
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// Whether the value is one of the named values (a cast number need not be).
        /// </summary>
        public static bool IsDefined(T value)
        {
            return Enum.IsDefined(typeof(T), value);
        }

        /// <summary>
        /// A named value of T given as a value of T, a number or a name; false for anything else.
        /// </summary>
        public static bool TryConvert(object value, out T result)
        {
            result = default;
            switch (value)
            {
                case null:
                    return false;
                case T typed when IsDefined(typed):
                    result = typed;
                    return true;
                case T _:
                    return false;
                case string text:
                    return TryConvert(text, out result, false);
            }

            var type = value.GetType();
            if (type.IsPrimitive && !(value is bool) && !(value is char) && !(value is float) && !(value is double))
            {
                var converted = (T)Enum.ToObject(typeof(T), value);
                if (IsDefined(converted))
                {
                    result = converted;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The named value whose name (or number) the text is, matching case only when
        /// ignoreCase is false; false for any other text.
        /// </summary>
        public static bool TryConvert(string value, out T result, bool ignoreCase)
        {
            if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), ignoreCase, out result) && IsDefined(result))
            {
                return true;
            }

            result = default;
            return false;
        }

        /// <summary>
        /// The text a value stands for: its [Description], else its [EnumMember] value, else its
        /// name (its number when it has no name).
        /// </summary>
        public static string GetDescriptionFromEnumValue(T value)
        {
            var name = Enum.GetName(typeof(T), value);
            if (name == null)
            {
                return value.ToString();
            }

            var field = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Static);
            var description = field?.GetCustomAttribute<DescriptionAttribute>();
            if (description != null)
            {
                return description.Description;
            }

            var member = field?.GetCustomAttribute<EnumMemberAttribute>();
            if (member?.Value != null)
            {
                return member.Value;
            }

            return name;
        }
    }
}
