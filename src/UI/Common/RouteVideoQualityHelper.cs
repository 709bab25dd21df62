/*
 * Maps a route's video quality number to an HD, 2K or 4K badge, or hides the badge below HD.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common
{
    public static class RouteVideoQualityHelper
    {
        private const string IconHD = "Images/Icons/icon-hd";
        private const string Icon2k = "Images/Icons/icon-2k";
        private const string Icon4k = "Images/Icons/icon-4k";

        public static void SetVideoQualityIcon(int videoQuality, UIImage videoQualityIcon)
        {
            var path = GetVideoQualityIcon(videoQuality);

            if (path == null)
            {
                videoQualityIcon.Hidden = true;
            }
            else
            {
                videoQualityIcon.Hidden = false;

                videoQualityIcon.Sprite = Resources.Load<Sprite>(path);
                // Shown at half the sprite's native size.
                videoQualityIcon.Size = videoQualityIcon.NativeSize / 2;
            }
        }

        /// <summary>
        /// For example, 720 gives null, 1080 gives HD, 1440 gives 2K and 2160 gives 4K. The order
        /// of the checks makes each threshold exclusive.
        /// </summary>
        private static string GetVideoQualityIcon(int quality)
        {
            if (quality < 1080)
                return null;

            if (quality > 1440)
                return Icon4k;

            if (quality > 1080)
                return Icon2k;

            return IconHD;
        }
    }
}
