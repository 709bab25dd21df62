using System;
using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    /// <summary>
    /// Colour gradients as colours, pixel rows and textures. A gradient is a list of colours with
    /// their locations (0..1, rising); between two locations the colour blends linearly, and
    /// outside the first and last location it holds the end colour.
    /// </summary>
    public static class Graphics2DUtils
    {
        /// <summary>
        /// The colour of the gradient at t.
        /// </summary>
        public static Color GetLinearGradientColor(Color[] colors, float[] locations, float t)
        {
            if (t <= locations[0])
            {
                return colors[0];
            }

            for (int i = 1; i < colors.Length; i++)
            {
                if (t <= locations[i])
                {
                    var span = locations[i] - locations[i - 1];
                    var f = span <= 0 ? 1f : (t - locations[i - 1]) / span;
                    return Color.Lerp(colors[i - 1], colors[i], f);
                }
            }

            return colors[colors.Length - 1];
        }

        /// <summary>
        /// count locations spread evenly from 0 to 1 (a single one at 0).
        /// </summary>
        public static float[] GetUniformGradientLocations(int count)
        {
            var result = new float[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = count > 1 ? (float)i / (count - 1) : 0f;
            }

            return result;
        }

        /// <summary>
        /// count colours sampled from the gradient, the first at startValue and the last at
        /// endValue.
        /// </summary>
        public static Color[] CreateLinearGradientPixels(int count, Color[] colors, float[] locations, float startValue, float endValue)
        {
            var pixels = new Color[count];
            for (int i = 0; i < count; i++)
            {
                var f = count > 1 ? (float)i / (count - 1) : 0f;
                pixels[i] = GetLinearGradientColor(colors, locations, startValue + (endValue - startValue) * f);
            }

            return pixels;
        }

        /// <summary>
        /// size colours going from color1 to color2 along the easing curve.
        /// </summary>
        public static Color[] GetEasedLinearGradient(int size, Color color1, Color color2, EasingFunction.Ease ease)
        {
            var pixels = new Color[size];
            for (int i = 0; i < size; i++)
            {
                var f = size > 1 ? (float)i / (size - 1) : 0f;
                pixels[i] = Color.Lerp(color1, color2, EasingFunction.Evaluate(ease, f));
            }

            return pixels;
        }

        /// <summary>
        /// A texture whose columns follow the gradient from left (startValue) to right
        /// (endValue).
        /// </summary>
        public static Texture2D CreateHorizontalLinearGradientTexture(int width, int height, Color[] colors, float[] locations, float startValue, float endValue)
        {
            var row = CreateLinearGradientPixels(width, colors, locations, startValue, endValue);
            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(row, 0, pixels, y * width, width);
            }

            return CreateTexture(width, height, pixels);
        }

        /// <summary>
        /// A texture whose rows go evenly through the colours, the first at the top and the last
        /// at the bottom.
        /// </summary>
        public static Texture2D CreateVerticalLinearGradientTexture(int width, int height, Color[] colors)
        {
            // Texture rows count from the bottom, so the column is sampled from the last colour up.
            var column = CreateLinearGradientPixels(height, colors, GetUniformGradientLocations(colors.Length), 1f, 0f);
            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = column[y];
                }
            }

            return CreateTexture(width, height, pixels);
        }

        /// <summary>
        /// A square texture size pixels wide whose colour follows the gradient from the centre
        /// (0) to the middle of an edge (1), holding the last colour beyond.
        /// </summary>
        public static Texture2D CreateRadialGradientTexture(int size, Color[] colors, float[] locations)
        {
            var pixels = new Color[size * size];
            var center = (size - 1) / 2f;
            var radius = Math.Max(size / 2f, 1f);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    var dx = x - center;
                    var dy = y - center;
                    var t = (float)Math.Sqrt(dx * dx + dy * dy) / radius;
                    pixels[y * size + x] = GetLinearGradientColor(colors, locations, t);
                }
            }

            return CreateTexture(size, size, pixels);
        }

        private static Texture2D CreateTexture(int width, int height, Color[] pixels)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
