using PeldaRia.Utils.Drawing;
using UnityEngine;

namespace Sydenor.UI
{
    /// <summary>
    /// Sprites and textures made in code: rounded rectangles and rings for backgrounds, borders
    /// and progress images, and images decoded from downloaded bytes.
    /// Corner radii are given as top-left, top-right, bottom-right and bottom-left, as UIView's
    /// CornerRadius.
    /// </summary>
    public static partial class UIUtils
    {
        private const float MaxSliceRadius = 256f;
        private const int MaxTextureSize = 4096;

        /// <summary>
        /// A white rounded rectangle of the given size; with a borderThickness above zero only its
        /// outline of that thickness is drawn. Edges are anti-aliased over one pixel.
        /// </summary>
        public static Sprite CreateSprite(float width, float height, Vector4 borderSlices, float borderThickness)
        {
            var texture = CreateTexture2D(Mathf.CeilToInt(width), Mathf.CeilToInt(height), borderSlices, borderThickness);
            return texture.CreateSprite();
        }

        /// <summary>
        /// The smallest sprite that holds the four corners with one pixel between them, to be
        /// drawn sliced; with a borderWidth above zero only the outline is drawn.
        /// </summary>
        public static Sprite CreateSprite(Vector4 cornerRadius, float borderWidth)
        {
            // A radius meant as "round ends" can be any large number; the slices need no more.
            cornerRadius = new Vector4(Mathf.Min(cornerRadius.x, MaxSliceRadius), Mathf.Min(cornerRadius.y, MaxSliceRadius),
                Mathf.Min(cornerRadius.z, MaxSliceRadius), Mathf.Min(cornerRadius.w, MaxSliceRadius));
            var width = Mathf.Max(cornerRadius.x, cornerRadius.w) + Mathf.Max(cornerRadius.y, cornerRadius.z) + 1f;
            var height = Mathf.Max(cornerRadius.x, cornerRadius.y) + Mathf.Max(cornerRadius.z, cornerRadius.w) + 1f;
            return CreateSprite(width, height, cornerRadius, borderWidth);
        }

        /// <summary>
        /// A sprite of the image in data (PNG or JPEG), or null when it can't be decoded.
        /// </summary>
        public static Sprite CreateSprite(byte[] data)
        {
            return CreateSprite(data, Vector4.zero);
        }

        public static Sprite CreateSprite(byte[] data, Vector4 border)
        {
            var texture = CreateTexture(data);
            return texture == null
                ? null
                : texture.CreateSprite();
        }

        /// <summary>
        /// A texture of the image in data (PNG or JPEG), or null when it can't be decoded.
        /// </summary>
        public static Texture2D CreateTexture(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            var texture = new Texture2D(2, 2);
            if (texture.LoadImage(data))
            {
                return texture;
            }

            Object.Destroy(texture);
            return null;
        }

        public static Texture2D CreateTexture2D(int width, int height, Vector4 cornerRadius)
        {
            return CreateTexture2D(width, height, cornerRadius, 0f);
        }

        private static Texture2D CreateTexture2D(int width, int height, Vector4 cornerRadius, float borderThickness)
        {
            width = Mathf.Clamp(width, 1, MaxTextureSize);
            height = Mathf.Clamp(height, 1, MaxTextureSize);
            var texture = new Texture2D(width, height) { wrapMode = TextureWrapMode.Clamp };
            var pixels = new Color[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    // Texture rows run bottom-up, so row 0 holds the bottom corners.
                    var outside = DistanceOutside(x + 0.5f, height - y - 0.5f, width, height, cornerRadius);
                    var alpha = Mathf.Clamp01(0.5f - outside);
                    if (borderThickness > 0f)
                    {
                        alpha = Mathf.Min(alpha, Mathf.Clamp01(outside + borderThickness + 0.5f));
                    }
                    pixels[y * width + x] = new Color(1f, 1f, 1f, alpha);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Signed distance of a point (x right, y down from the top-left) to the rounded
        /// rectangle's edge: negative inside, positive outside.
        /// </summary>
        private static float DistanceOutside(float x, float y, float width, float height, Vector4 radius)
        {
            var left = x < width / 2f;
            var top = y < height / 2f;
            var r = top ? (left ? radius.x : radius.y) : (left ? radius.w : radius.z);
            r = Mathf.Min(r, Mathf.Min(width, height) / 2f);

            var cx = left ? r : width - r;
            var cy = top ? r : height - r;
            var inCornerX = left ? x < cx : x > cx;
            var inCornerY = top ? y < cy : y > cy;
            if (r > 0f && inCornerX && inCornerY)
            {
                var dx = x - cx;
                var dy = y - cy;
                return Mathf.Sqrt(dx * dx + dy * dy) - r;
            }

            var toEdgeX = Mathf.Min(x, width - x);
            var toEdgeY = Mathf.Min(y, height - y);
            return -Mathf.Min(toEdgeX, toEdgeY);
        }
    }
}
