/*
 * Extension helpers that convert colors to and from hex strings through Unity's ColorUtility, and
 * find the closest color in a palette.
 */
using System;
using UnityEngine;

namespace Sydenor.Utils
{
    public static class ColorUtils
    {
        public static Color FromHex(this string hexString)
        {
            if (string.IsNullOrEmpty(hexString))
            {
                throw new ArgumentNullException(nameof(hexString), $"{nameof(hexString)} must be valid hexadecimal string");
            }

            // The "#" prefix is optional on input, so "FF0000" is parsed as "#FF0000".
            if (!hexString.StartsWith("#"))
            {
                hexString = "#" + hexString;
            }
            
            if (ColorUtility.TryParseHtmlString(hexString, out var color))
            {
                return color;
            }
            
            throw new ArgumentException($"{hexString} is an invalid hexadecimal string",  nameof(hexString));
        }

        public static string ToHexRGB(Color color)
        {
            return ColorUtility.ToHtmlStringRGB(color);
        }
        
        public static string ToHexRGBA(Color color)
        {
            return ColorUtility.ToHtmlStringRGBA(color);
        }

        /// <summary>
        /// Exact equality, alpha included, returns at once; otherwise the smallest squared RGB
        /// distance wins, with alpha ignored and ties keeping the earlier index. For palette black
        /// and white and color (0.6, 0.6, 0.6), the distances are 1.08 and 0.48, so the result is
        /// 1. An empty array returns -1.
        /// </summary>
        public static int IndexOfClosest(this Color[] colors, Color color)
        {
            var min = float.MaxValue;
            var index = -1;
            for (var i = 0; i < colors.Length; ++i)
            {
                if (colors[i] == color)
                {
                    return i;
                }

                var dr = colors[i].r - color.r;
                var dg = colors[i].g - color.g;
                var db = colors[i].b - color.b;
                var distance = dr * dr + dg * dg + db * db;
                if (distance < min)
                {
                    min = distance;
                    index = i;
                }
            }

            return index;
        
        }
    }
}
