using UnityEngine;

namespace Sydenor.Utils
{
    /// <summary>
    /// Helpers for colour palettes and textures drawn from them.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// The index of the colour nearest to color (RGBA distance), or -1 when colors is empty.
        /// </summary>
        public static int IndexOfClosest(this Color[] colors, Color color)
        {
            var index = -1;
            var best = float.MaxValue;
            for (var i = 0; i < colors.Length; i++)
            {
                var c = colors[i];
                var distance = (c.r - color.r) * (c.r - color.r) + (c.g - color.g) * (c.g - color.g)
                    + (c.b - color.b) * (c.b - color.b) + (c.a - color.a) * (c.a - color.a);
                if (distance < best)
                {
                    best = distance;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// A sprite of the whole texture, pivot in the centre.
        /// </summary>
        public static Sprite CreateSprite(this Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
