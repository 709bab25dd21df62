/*
 * Builds a new texture of the requested width and Thickness rows, starts it fully transparent, and
 * paints the dash pattern for the three dashed styles. It then assigns the texture to this image.
 * A style outside those cases leaves the line transparent.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart.Grids
{
    public class GridY : UIRawImage
    {
        private const int Thickness = 1;
        private const int DashLenght = 3;
        private const int DashSpace = 5;

        private Color GridColor => Colors.Workouts.White40;

        public void Generate(GridYStyle style, int width)
        {
            var texture = CreateTexture(width, Thickness, true);

            // Every style draws the same dashes; the fade-out styles add no fade.
            switch (style)
            {
                case GridYStyle.Dashed:
                case GridYStyle.DashedFadeOutRight:
                case GridYStyle.DashedFadeOutLeft:
                    GenerateDashedGridTexture(texture, GridColor);
                    break;
            }

            Texture = texture;
        }

        private static Texture2D CreateTexture(int width, int height, bool transparent)
        {
            // Point filtering and clamping keep the dash edges sharp when the texture is
            // stretched, and the texture has no mipmaps.
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            if (transparent)
            {
                // A default Color32 array is transparent black, and it is written one row at a
                // time.
                Color32[] colors = new Color32[width];
                for (int h = 0; h < height; h++)
                {
                    texture.SetPixels32(0, h, width, 1, colors);
                }
            }
            texture.Apply();
            return texture;
        }

        private static void GenerateDashedGridTexture(Texture2D texture, Color color)
        {
            int width = texture.width;
            int height = texture.height;
            int count = 0;
            for (int x = 0; x < width; x++)
            {
                ++count;
                for (int y = 0; y < height; y++)
                {
                    texture.SetPixel(x, y, color);
                }

                // After 3 painted columns, x jumps by 5 and the loop adds 1. So columns 0-2 are
                // painted, 3-7 stay clear, and 8-10 are painted, giving an 8-pixel period.
                if (count == DashLenght)
                {
                    count = 0;
                    x += DashSpace;
                }
            }
            texture.Apply();
        }
    }
}
