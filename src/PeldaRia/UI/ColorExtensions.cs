using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Colour comparisons for views that skip redrawing when a colour has not changed.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// True when both colours are the same at 8 bits a channel, so float rounding of a colour
        /// read back from a label does not count as a change.
        /// </summary>
        public static bool Compare(this Color color, Color32 other)
        {
            Color32 own = color;
            return own.r == other.r && own.g == other.g && own.b == other.b && own.a == other.a;
        }
    }
}
