using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    /// <summary>
    /// Lookups in colour lists and sprites from textures.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// The index of the colour nearest to the value (straight-line distance over red, green,
        /// blue and alpha); -1 for an empty list.
        /// </summary>
        public static int IndexOfClosest(this Color[] colors, Color value)
        {
            var best = -1;
            var bestDistance = float.MaxValue;
            for (int i = 0; i < colors.Length; i++)
            {
                var dr = colors[i].r - value.r;
                var dg = colors[i].g - value.g;
                var db = colors[i].b - value.b;
                var da = colors[i].a - value.a;
                var distance = dr * dr + dg * dg + db * db + da * da;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }

            return best;
        }

        /// <summary>
        /// A sprite showing the whole texture, pivoted at its centre.
        /// </summary>
        public static Sprite CreateSprite(this Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
