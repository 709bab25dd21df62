using System;
using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    /// <summary>
    /// Draws lines and curves into a texture's pixels (x to the right, y up, in pixels): the
    /// pen's colour is set on every pixel within half the pen's thickness of the path. Pixels
    /// outside the texture are skipped; the caller applies the texture.
    /// </summary>
    public static class Graphics2D
    {
        public static void DrawLine(this Texture2D texture, Pen pen, int x0, int y0, int x1, int y1)
        {
            DrawSegment(texture, pen, x0, y0, x1, y1);
        }

        /// <summary>
        /// The quadratic Bézier curve from (x0, y0) to (x2, y2) pulled towards the control point
        /// (x1, y1).
        /// </summary>
        public static void DrawQuadraticBezier(this Texture2D texture, Pen pen, float x0, float y0, float x1, float y1, float x2, float y2)
        {
            // One step per pixel or so of the control polygon's length.
            var length = Distance(x0, y0, x1, y1) + Distance(x1, y1, x2, y2);
            var steps = Math.Max(1, (int)Math.Ceiling(length));
            float px = x0, py = y0;
            for (int i = 1; i <= steps; i++)
            {
                var t = (float)i / steps;
                var u = 1 - t;
                var x = u * u * x0 + 2 * u * t * x1 + t * t * x2;
                var y = u * u * y0 + 2 * u * t * y1 + t * t * y2;
                DrawSegment(texture, pen, px, py, x, y);
                px = x;
                py = y;
            }
        }

        private static float Distance(float x0, float y0, float x1, float y1)
        {
            return (float)Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
        }

        private static void DrawSegment(Texture2D texture, Pen pen, float x0, float y0, float x1, float y1)
        {
            var radius = Math.Max(pen.Thickness / 2f, 0.5f);
            var minX = Math.Max(0, (int)Math.Floor(Math.Min(x0, x1) - radius));
            var maxX = Math.Min(texture.width - 1, (int)Math.Ceiling(Math.Max(x0, x1) + radius));
            var minY = Math.Max(0, (int)Math.Floor(Math.Min(y0, y1) - radius));
            var maxY = Math.Min(texture.height - 1, (int)Math.Ceiling(Math.Max(y0, y1) + radius));
            float dx = x1 - x0, dy = y1 - y0;
            var lengthSq = dx * dx + dy * dy;
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    // Distance from the pixel to the nearest point of the segment.
                    var t = lengthSq <= 0 ? 0 : Mathf.Clamp01(((x - x0) * dx + (y - y0) * dy) / lengthSq);
                    var ex = x0 + t * dx - x;
                    var ey = y0 + t * dy - y;
                    if (ex * ex + ey * ey <= radius * radius)
                    {
                        texture.SetPixel(x, y, pen.Color);
                    }
                }
            }
        }
    }
}
