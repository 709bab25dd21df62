using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    /// <summary>
    /// Sprites from textures.
    /// </summary>
    public static class TextureExtensions
    {
        /// <summary>
        /// A sprite showing the whole texture, pivoted at its centre.
        /// </summary>
        public static Sprite CreateSprite(this Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
