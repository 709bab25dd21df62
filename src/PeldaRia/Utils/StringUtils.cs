using System;
using System.Globalization;
using System.Text;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Small string helpers for logs, file names and templates.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// At most the first maxLength characters; null stays null.
        /// </summary>
        public static string SubstringMax(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }

            return text.Substring(0, maxLength);
        }

        /// <summary>
        /// The bytes as lowercase hex, two digits each (the usual form of a hash).
        /// </summary>
        public static string BytesToString(this byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The value as text in the invariant culture, with the format when the value takes one;
        /// null gives an empty string.
        /// </summary>
        public static string ToString(object value, string format)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is IFormattable formattable)
            {
                return formattable.ToString(format, CultureInfo.InvariantCulture);
            }

            return value.ToString();
        }

        /// <summary>
        /// The text without the prefix when it starts with it, else unchanged.
        /// </summary>
        public static string RemoveLeft(string text, string prefix)
        {
            if (text != null && !string.IsNullOrEmpty(prefix) && text.StartsWith(prefix, StringComparison.Ordinal))
            {
                return text.Substring(prefix.Length);
            }

            return text;
        }

        /// <summary>
        /// The text without the suffix when it ends with it, else unchanged.
        /// </summary>
        public static string RemoveRight(string text, string suffix)
        {
            if (text != null && !string.IsNullOrEmpty(suffix) && text.EndsWith(suffix, StringComparison.Ordinal))
            {
                return text.Substring(0, text.Length - suffix.Length);
            }

            return text;
        }

        /// <summary>
        /// The text with its first character in upper case ("frame" gives "Frame").
        /// </summary>
        public static string FirstCharToUpper(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        public static string EmptyToNull(this string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }
    }
}
