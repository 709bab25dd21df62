/*
 * Static helpers for JWT encoding: base64url conversion of token segments, and a reflection-based
 * conversion of an object into a claim dictionary keyed by DataMember names where present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Sydenor.Backend.Jwt.Encoders;

namespace Sydenor.Backend.Jwt
{
    /// <summary>
    /// Jwt utils
    /// </summary>
    public static class JwtHelper
    {
        /// <summary>
        /// Drops '=' padding by keeping the text before the first '=', then maps the two standard
        /// base64 symbols to their URL-safe forms; e.g. the single byte 0x00 gives "AA==" and then
        /// "AA".
        /// </summary>
        public static string Base64UrlEncode(byte[] input)
        {   
            return Convert.ToBase64String(input)
                .Split('=')[0] // Remove any trailing '='s
                .Replace('+', '-') // 62nd char of encoding
                .Replace('/', '_'); // 63rd char of encoding
        }

        public static byte[] Base64UrlDecode(string input)
        {
            // An empty segment throws here, so a token with an empty header, payload or signature
            // part fails at decode.
            if (string.IsNullOrEmpty(input)) throw new ArgumentException("Input null or empty");

            string base64 = input;
            base64 = base64.Replace('-', '+'); // 62nd char of encoding
            base64 = base64.Replace('_', '/'); // 63rd char of encoding

            // Base64 needs a length divisible by 4: a remainder of 2 gets "==", 3 gets "=", and 1
            // cannot come from real data, so it is rejected; e.g. "AA" becomes "AA==" and decodes
            // to one byte.
            switch (base64.Length % 4) // Pad with trailing '='s
            {
                case 0: break; // No pad chars in this case
                case 2: base64 += "=="; break; // Two pad chars
                case 3: base64 += "="; break; // One pad char
                default: throw new Exception("Illegal base64url string!");
            }
            
            return Convert.FromBase64String(base64);
        }

        /// <summary>
        /// Properties are read first, then fields; a DataMember name that collides with another
        /// member's key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static IDictionary<string, object> ToDictionary(object source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var result = new Dictionary<string, object>();
            
            var sourceType = source.GetType();

            var properties = sourceType.GetProperties();
            foreach (var prop in properties)
            {
                if (prop.CanRead)
                {
                    var attrs = prop.GetCustomAttributes(typeof(DataMemberAttribute), false)
                        .OfType<DataMemberAttribute>().ToList();
                    if (attrs.Any())
                        result.Add(attrs.First().Name ?? prop.Name, prop.GetValue(source));
                    else
                        result.Add(prop.Name, prop.GetValue(source));
                }
            }

            var fields = sourceType.GetFields();
            foreach (var field in fields)
            {
                // Fields marked [NonSerialized] are left out; properties have no such filter
                // beyond being readable.
                if (field.IsPublic && !field.IsNotSerialized)
                {
                    var attrs = field.GetCustomAttributes(typeof(DataMemberAttribute), false)
                        .OfType<DataMemberAttribute>().ToList();
                    if (attrs.Any())
                        result.Add(attrs.First().Name ?? field.Name, field.GetValue(source));
                    else
                        result.Add(field.Name, field.GetValue(source));
                }
            }

            return result;
        }
    }
}
