/*
 * Rescales a Unity texture by bilinear interpolation. The old pixels are copied out first, then
 * the same Texture2D is resized, refilled and uploaded, so callers keep their reference.
 */
using UnityEngine;

namespace PeldaRia.Scripts.Utils.Image
{
    /// <summary>
    /// Resizes textures in place.
    /// </summary>
    public static class TextureScale
    {
        /// <summary>
        /// Resizes the texture to the new size, each new pixel blended from the four nearest old
        /// ones, and applies it.
        /// </summary>
        public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
        {
            var oldWidth = texture.width;
            var oldHeight = texture.height;
            var source = texture.GetPixels();
            var result = new Color[newWidth * newHeight];

            // The ratio maps the first and last new pixels onto the first and last old ones.
            // Shrinking a width of 5 to 3 gives ratio 2, so new columns 0, 1 and 2 sample old
            // columns 0, 2 and 4. A new size of 1 gives ratio 0 and samples only the first column
            // or row.
            var ratioX = newWidth > 1 ? (oldWidth - 1f) / (newWidth - 1) : 0f;
            var ratioY = newHeight > 1 ? (oldHeight - 1f) / (newHeight - 1) : 0f;
            for (int y = 0; y < newHeight; y++)
            {
                var sy = y * ratioY;
                var y0 = (int)sy;
                // Clamping the upper neighbour at the last row keeps its index inside the source
                // array.
                var y1 = Mathf.Min(y0 + 1, oldHeight - 1);
                var fy = sy - y0;
                for (int x = 0; x < newWidth; x++)
                {
                    var sx = x * ratioX;
                    var x0 = (int)sx;
                    var x1 = Mathf.Min(x0 + 1, oldWidth - 1);
                    var fx = sx - x0;
                    // Blends along x on both rows, then between the rows by fy. Weights of 0.5 and
                    // 0.5 average all four neighbours equally.
                    var bottom = Color.Lerp(source[y0 * oldWidth + x0], source[y0 * oldWidth + x1], fx);
                    var top = Color.Lerp(source[y1 * oldWidth + x0], source[y1 * oldWidth + x1], fx);
                    result[y * newWidth + x] = Color.Lerp(bottom, top, fy);
                }
            }

            // The source pixels were read before Resize. SetPixels fills the new size, and Apply
            // uploads it.
            texture.Resize(newWidth, newHeight);
            texture.SetPixels(result);
            texture.Apply();
        }
    }
}
