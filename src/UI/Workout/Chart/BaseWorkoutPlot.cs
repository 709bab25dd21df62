/*
 * Base image for chart plots. It holds the max-value positions that charts read during layout and
 * provides helpers that create clamped, point-filtered RGBA textures, cleared to transparent
 * unless asked otherwise.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class BaseWorkoutPlot : UIRawImage
    {
        public float MaxValue { get; protected set; } = 0;
        public float MaxValuePosition { get; protected set; } = 0;
        /// <summary>
        /// BaseWorkoutChart.LayoutChildren multiplies the plot height by this to size the Y axis.
        /// </summary>
        public float MaxIntervalValuePosition { get; protected set; } = 0;

        // generic texture helpers

        protected static Texture2D CreateTexture(int width, int height, bool transparent = true)
        {
            Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
            result.wrapMode = TextureWrapMode.Clamp;
            result.filterMode = FilterMode.Point;

            if (transparent)
            {
                ClearTexture(result);
            }

            return result;
        }

        /// <summary>
        /// Each row is overwritten with a default Color32 array, which has all channels zero,
        /// giving transparent black.
        /// </summary>
        protected static void ClearTexture(Texture2D texture)
        {
            int width = texture.width;
            int height = texture.height;
            Color32[] lane = new Color32[width];

            for (int j = 0; j < height; j++)
                texture.SetPixels32(0, j, width, 1, lane);
        }

    }
}
