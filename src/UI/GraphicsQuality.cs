/*
 * Derives window resolutions from a requested width and the display's native size, which is read
 * once when the class is first used. It also estimates GPU pixel fill rate from shader level,
 * processor count and graphics memory. GetScreenResolution maps a quality level to a preset width
 * and forwards it to GetScreenResolutionFromWidth.
 */
using Sydenor;
using UnityEngine;

namespace Sydenor.UI
{
    public static class GraphicsQuality
    {
        public const int LowLevel = 0;
        public const int NormalLevel = 1;
        public const int HighLevel = 2;

        /// <summary>
        /// Read once during type initialization from the display the main camera targets, so later
        /// display changes are not seen; a value of 0 makes the resolution methods fall back to
        /// 4:3.
        /// </summary>
        private static readonly int MaxScreenWidth = Display.displays[Camera.main.targetDisplay].systemWidth;
        private static readonly int MaxScreenHeight = Display.displays[Camera.main.targetDisplay].systemHeight;
        /// <summary>
        /// Indexed by quality level: LowLevel 0 gives 1024, NormalLevel 1440 and HighLevel 1920;
        /// any other level throws IndexOutOfRangeException.
        /// </summary>
        private static readonly int[] ScreenWidths = { 1024, 1440, 1920 };
        
        public static Vector2Int GetScreenResolution(int level) // provides a screen resolution based on game quality settings
        {
            return GetScreenResolutionFromWidth(ScreenWidths[level], false, out var _);
        }

        /// <summary>
        /// Without forceLargeResolution, a width wider than the native one is clamped to the full
        /// native size; otherwise the height keeps the native aspect, e.g. on 2560x1440 a width of
        /// 1920 gives 1920 / 1.778 = 1080. With unknown maxima, integer math gives 4:3, so 1024
        /// becomes 1024x768; reason reports which branch applied.
        /// </summary>
        public static Vector2Int GetScreenResolutionFromWidth(int width, bool forceLargeResolution, out string reason)
        {
            if (MaxScreenWidth == 0 || MaxScreenHeight == 0)
            {
                reason = "max values not initialized yet";
                return new Vector2Int(width, width * 3 / 4);
            }
            
            if (!forceLargeResolution && width > MaxScreenWidth)
            {
                reason = $"requested width({width}) is larger than detected maximum({MaxScreenWidth})";
                return new Vector2Int(MaxScreenWidth, MaxScreenHeight);
            }
            
            float nativeAspectRatio = (float)MaxScreenWidth / MaxScreenHeight;
            
            // normal handling
            int height = Mathf.RoundToInt(width / nativeAspectRatio);
            
            reason = "standard aspect calculation for height";
            return new Vector2Int(width, height);
        }

        /// <summary>
        /// Starts from 1000, 1300, 2000 or 3000 by shader level, triples at 6 or more processors or
        /// doubles at 3 to 5, then doubles at 512 MB or more of graphics memory or halves at 128 MB
        /// or less. Results range from 500 to 18000; e.g. shader level 50, 8 cores and 4096 MB give
        /// 3000 * 3 * 2 = 18000.
        /// </summary>
        public static int GetEstimatedPixelFillrate()
        {
            int shaderLevel = SystemInfo.graphicsShaderLevel;

            int memorySize = SystemInfo.graphicsMemorySize; // whole mem, real bandwidth available is only some part of it
            int processorCount = SystemInfo.processorCount;
            int pixelFillRateMpixels;
            if (shaderLevel < 10)
            {
                pixelFillRateMpixels = 1000;
            } 
            else if (shaderLevel < 20)
            {
                pixelFillRateMpixels = 1300;
            } 
            else if (shaderLevel < 30)
            {
                pixelFillRateMpixels = 2000;
            } 
            else
            {
                pixelFillRateMpixels = 3000;
            }
            
            if (processorCount >= 6)
            {
                pixelFillRateMpixels *= 3;
            } 
            else if (processorCount >= 3)
            {
                pixelFillRateMpixels *= 2;
            }

            if (memorySize >= 512)
            {
                pixelFillRateMpixels *= 2;
            }
            else if (memorySize <= 128)
            {
                pixelFillRateMpixels /= 2;
            }

            return pixelFillRateMpixels;
        }
    }
}
