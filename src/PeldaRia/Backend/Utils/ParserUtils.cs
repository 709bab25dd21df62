/*
 * Parses floats and doubles that may use a comma as the decimal mark. Each method turns every ','
 * into '.' and then parses with the invariant culture and NumberStyles.Float, so "3,5" and "3.5"
 * both give 3.5.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace PeldaRia.Backend.Utils
{
    public static class ParserUtils
    {
        /// <summary>
        /// Parses string, replaces groups symbol (',' to '.' for example)
        /// </summary>
        public static float ParseFloat(string s)
        {
            s = s.Replace(',', '.');
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses string, replaces groups symbol (',' to '.' for example)
        /// </summary>
        public static bool TryParseFloat(string s, out float result)
        {
            // A null s throws NullReferenceException at Replace, before TryParse can return false;
            // the other three methods behave the same way on null.
            s = s.Replace(',', '.');
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        public static double ParseDouble(string s)
        {
            s = s.Replace(',', '.');
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
        
        public static bool TryParseDouble(string s, out double result)
        {
            s = s.Replace(',', '.');
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
    }
}
