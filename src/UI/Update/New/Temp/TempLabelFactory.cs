/*
 * Static helpers restyle an existing label. Each sets the same four properties (colour, font, size
 * and middle-centre alignment), so the last style applied wins. Sizes run from 96 for headers down
 * to 16. All use white except SetSmallStyle, which uses an inverted neutral colour.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Update.New.Temp
{
    public static class TempLabelFactory
    {
        /// <summary>
        /// Not an extension method, like SetRegularStyle and SetExtraSmallStyle, so it is called as
        /// TempLabelFactory.SetHeaderStyle(label).
        /// </summary>
        public static void SetHeaderStyle(UILabel label)
        {
            label.Color = Colors.White;
            label.Font = Fonts.Temp.HeadingProExtraBoldItalic800;
            label.FontSize = 96;
            label.Alignment = UnityEngine.TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// An extension method, so it can be called as label.SetSmallHeaderStyle().
        /// </summary>
        public static void SetSmallHeaderStyle(this UILabel label)
        {
            label.Color = Colors.White;
            label.Font = Fonts.Temp.HeadingProExtraBoldItalic800;
            label.FontSize = 60;
            label.Alignment = UnityEngine.TextAnchor.MiddleCenter;
        }

        public static void SetLargeStyle(this UILabel label)
        {
            label.Color = Colors.White;
            label.Font = Fonts.Temp.HeadingProDoubleExtraBold700;
            label.FontSize = 32;
            label.Alignment = UnityEngine.TextAnchor.MiddleCenter;
        }

        public static void SetRegularStyle(UILabel label)
        {
            label.Color = Colors.White;
            label.Font = Fonts.Temp.HeadingProDoubleExtraBold700;
            label.FontSize = 26;
            label.Alignment = UnityEngine.TextAnchor.MiddleCenter;
        }

        public static void SetMediumStyle(this UILabel label)
        {
            label.Color = Colors.White;
            label.Font = Fonts.Temp.HeadingProDoubleBold600;
            label.FontSize = 24;
            label.Alignment = UnityEngine.TextAnchor.MiddleCenter;
        }

        public static void SetSmallStyle(this UILabel label)
        {
            label.Color = Colors.Temp.ForegroundInvertedNeutral;
            label.Font = Fonts.Temp.HeadingProDoubleBold600;
            label.FontSize = 20;
            label.Alignment = UnityEngine.TextAnchor.MiddleCenter;
        }

        public static void SetExtraSmallStyle(UILabel label)
        {
            label.Color = Colors.White;
            label.Font = Fonts.Temp.HeadingProDoubleBold600;
            label.FontSize = 16;
            label.Alignment = UnityEngine.TextAnchor.MiddleCenter;
        }
    }
}
