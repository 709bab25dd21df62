/*
 * Regular rider pin: supplies RiderPinViewBase with a 30×35 pin, an 18×18 icon and an icon inset
 * of 6.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class RiderPinView : RiderPinViewBase
    {
        private const int width = 30;
        private const int height = 35;
        private const int iconWidth = 18;
        private const int iconHeight = 18;
        private const int iconInset = 6;

        protected override Vector2 GetSize()
        {
            return new Vector2(width, height);
        }

        protected override Vector2 GetIconSize()
        {
            return new Vector2(iconWidth, iconHeight);
        }

        protected override int GetIconInset()
        {
            return iconInset;
        }
    }
}
