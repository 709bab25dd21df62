/*
 * Extension methods that convert between hex color strings and Unity Color values, delegating both
 * directions to ColorUtils.
 */
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.Avatar.Model
{
    public static class AvatarColorExtension
    {
        public static Color ToUnityColor(this string hexColor)
        {
            return ColorUtils.FromHex(hexColor);
        }

        public static string ToUnityColorString (this Color me) {
            return ColorUtils.ToHexRGB(me);
        }   
    }
}
