/*
 * Provides the app's shared palette as static members: opaque base colors, alpha variants that
 * copy a base color and override only its alpha, and arrays built once from those colors. The
 * nested Temp and Workouts classes hold further sets as static fields. Workouts also supplies a
 * five-color power gradient, its matching stop positions and a rule choosing black or white text
 * over it. The hex string arrays are derived from the color arrays during type initialization, so
 * their field order matters.
 */
using System.Linq;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI
{
    public static class Colors
    {
        /// <summary>
        /// Color is a struct, so each property below returns a fresh copy on every access; changing
        /// a returned value never alters the palette.
        /// </summary>
        public static Color Clear => Color.clear;

        #region Base colors

        /// <summary>
        /// The three-argument constructor leaves alpha at 1, so base colors are fully opaque; the
        /// numbered variants below copy a base color and change only alpha, e.g. Black90 is (0, 0,
        /// 0, 0.9).
        /// </summary>
        public static Color Black => new Color(0f, 0f, 0f);
        public static Color Black90 { get { var color = Black; color.a = 0.9f; return color; } }
        public static Color Black50 { get { var color = Black; color.a = 0.5f; return color; } }
        public static Color Black40 { get { var color = Black; color.a = 0.4f; return color; } }
        public static Color Black80 { get { var color = Black; color.a = 0.8f; return color; } }
        public static Color Black70 { get { var color = Black; color.a = 0.7f; return color; } }
        public static Color Black64 { get { var color = Black; color.a = 0.64f; return color; } }
        public static Color Black25 { get { var color = Black; color.a = 0.25f; return color; } }
        public static Color Black8 { get { var color = Black; color.a = 0.08f; return color; } }
        public static Color Black0 { get { var color = Black; color.a = 0f; return color; } }

        /// <summary>
        /// RealBlack has the same RGB and alpha as Black; its variants differ only by the alpha
        /// they set, 0.88 and 0.72.
        /// </summary>
        public static Color RealBlack => new Color(0f, 0f, 0f);
        public static Color RealBlack88 { get { var color = RealBlack; color.a = 0.88f; return color; } }
        public static Color RealBlack72 { get { var color = RealBlack; color.a = 0.72f; return color; } }

        public static Color White => new Color(1f, 1f, 1f);
        public static Color White80 { get { var color = White; color.a = 0.8f; return color; } }
        public static Color White70 { get { var color = White; color.a = 0.7f; return color; } }
        public static Color White60 { get { var color = White; color.a = 0.6f; return color; } }
        public static Color White40 { get { var color = White; color.a = 0.4f; return color; } }
        public static Color White50 { get { var color = White; color.a = 0.5f; return color; } }
        public static Color White25 { get { var color = White; color.a = 0.25f; return color; } }
        public static Color White20 { get { var color = White; color.a = 0.2f; return color; } }
        public static Color White15 { get { var color = White; color.a = 0.15f; return color; } }
        public static Color White10 { get { var color = White; color.a = 0.1f; return color; } }
        public static Color White8 { get { var color = White; color.a = 0.08f; return color; } }
        public static Color White5 { get { var color = White; color.a = 0.05f; return color; } }
        public static Color White0 { get { var color = White; color.a = 0f; return color; } }

        public static Color Gray => new Color(0.6f, 0.6f, 0.6f);
        public static Color Gray33 { get { var color = Gray; color.a = 0.33f; return color; } }

        public static Color LightGray => new Color(0.8f, 0.8f, 0.8f);

        public static Color DarkGray => new Color(0.23f, 0.24f, 0.25f);
        public static Color VirtualPartnersBackgroundGray => new Color(0.188f, 0.196f, 0.196f);
        public static Color DarkGray33 { get { var color = DarkGray; color.a = 0.33f; return color; } }

        public static Color LorvavoGrayBackground => new Color(0.26f, 0.26f, 0.26f);
        public static Color LorvavoGreen => new Color(0.29f, 0.98f, 0.24f);
        public static Color LorvavoRed => new Color(0.96f, 0.28f, 0.40f);

        public static Color Orange => new Color(0.89f, 0.36f, 0.18f);
        public static Color DarkOrange => new Color(0.65f, 0.21f, 0.08f);
        public static Color Green => new Color(0.36f, 0.78f, 0.17f);
        public static Color Green50 { get { var color = Green; color.a = 0.5f; return color; } }

        public static Color Blue => new Color(0.21f, 0.66f, 0.86f);
        public static Color Blue50 { get { var color = Blue; color.a = 0.5f; return color; } }
        /// <summary>
        /// Unlike Blue50, Blue25 is not Blue with a lower alpha: it is an opaque color with its own
        /// RGB values.
        /// </summary>
        public static Color Blue25 => new Color(0.16f, 0.52f, 0.67f);

        public static Color Yellow => new Color(0.98f, 0.81f, 0.02f);
        public static Color Yellow70 { get { var color = Yellow; color.a = 0.7f; return color; } }

        public static Color Yellow8 { get { var color = Yellow; color.a = 0.08f; return color; } }

        public static Color Purple => new Color(0.549f, 0.180f, 0.894f);
        public static Color Brown => new Color(0.5686f, 0.4745f, 0.18f);

        public static Color DarkGreen => new Color(0.2f, 0.5647f, 0.48f);
        public static Color Red => new Color(0.9294f, 0.1372549f, 0.1372549f);
        public static Color DarkPurple => new Color(0.2196f, 0.145f, 0.372549f);
        public static Color Pink => new Color(0.89f, 0.18f, 0.38f);

        public static Color Facebook => new Color(0.25f, 0.35f, 0.58f);
        public static Color Twitter => new Color(0.41f, 0.67f, 0.91f);
        /// <summary>
        /// Built from a hex string through ColorUtils.FromHex on each access rather than from float
        /// components; the skin colors below work the same way.
        /// </summary>
        public static Color Strava => ColorUtils.FromHex("#FC4C02");
        
        public static Color SkinIvory => ColorUtils.FromHex("#F3E1D7");
        public static Color SkinSand => ColorUtils.FromHex("#a6958d");
        public static Color SkinWarmBeige => ColorUtils.FromHex("#b9a8a0");
        public static Color SkinWarmPotato => ColorUtils.FromHex("#cdbbb2");
        public static Color SkinHoney => ColorUtils.FromHex("#e0cec5");
        public static Color SkinAlmond => ColorUtils.FromHex("#93827B");

        #endregion

        #region Palettes

        /// <summary>
        /// Filled once during type initialization from the property values at that moment; readonly
        /// stops the array reference from being replaced, but its eleven elements can still be
        /// assigned, and any such change is seen by every reader.
        /// </summary>
        public static readonly Color[] RiderColors =
        {
            Green,
            Orange,
            Yellow,
            DarkOrange,
            Gray,
            Pink,
            Purple,
            DarkPurple,
            DarkGreen,
            Brown,
            Red
        };

        /// <summary>
        /// Five opaque colors given directly as float components, independent of the Skin*
        /// properties.
        /// </summary>
        public static readonly Color[] OldSkinColors =
        {
            new Color(0.55f, 0.33f, 0.14f),
            new Color(0.77f, 0.53f, 0.26f),
            new Color(0.88f, 0.67f, 0.41f),
            new Color(0.95f, 0.76f, 0.49f),
            new Color(1.0f, 0.86f, 0.67f)
        };

        /// <summary>
        /// Static field initializers run in textual order, so OldSkinColors is already filled here;
        /// moving this line above it would pass null to Select and throw during type
        /// initialization. Each entry is the ToHexRGB string for the color at the same index.
        /// </summary>
        public static readonly string[] OldSkinHexColors =
            OldSkinColors.Select(c => ColorUtils.ToHexRGB(c)).ToArray();

        /// <summary>
        /// Six entries built from the Skin* properties; the order here also sets the order of
        /// SkinHexColors.
        /// </summary>
        public static readonly Color[] SkinColors =
        {
            SkinAlmond,
            SkinHoney,
            SkinWarmBeige,
            SkinWarmPotato,
            SkinSand,
            SkinIvory
        };
        
        /// <summary>
        /// Same index-for-index conversion as OldSkinHexColors, and it likewise depends on
        /// SkinColors being declared first.
        /// </summary>
        public static readonly string[] SkinHexColors =
            SkinColors.Select(c => ColorUtils.ToHexRGB(c)).ToArray();

        /// <summary>
        /// Seven opaque colors whose components each take 0.45, 0.75 or 0.90, moving from the
        /// blue-heavy first entry to the red-heavy last.
        /// </summary>
        public static readonly Color[] ZoneColors =
        {
            new Color(0.45f, 0.45f, 0.90f),
            new Color(0.45f, 0.75f, 0.90f),
            new Color(0.45f, 0.90f, 0.75f),
            new Color(0.45f, 0.90f, 0.45f),
            new Color(0.75f, 0.90f, 0.45f),
            new Color(0.90f, 0.75f, 0.45f),
            new Color(0.90f, 0.45f, 0.45f),
        };

        #endregion

        /// <summary>
        /// Unlike the outer class, these are public static fields that can be reassigned at
        /// runtime; Color32 values from 0 to 255 convert implicitly to Color's 0 to 1 range, so an
        /// alpha of 255 becomes 1.
        /// </summary>
        public static class Temp
        {
            public static Color JonquilYellow = new Color32(252, 205, 0, 255);
            public static Color DarkInkBlue = new Color32(17, 7, 40, 255);
            /// <summary>
            /// Reads DarkInkBlue on each access, so it follows any reassignment of that field;
            /// inside Temp, the name resolves to Temp's own field.
            /// </summary>
            public static Color DarkInkBlue96 { get { var color = DarkInkBlue; color.a = 0.96f; return color; } }

            public static Color ElectricIndigo = new Color32(112, 15, 232, 255);
            public static Color DetailGrey = new Color32(160, 157, 180, 255);
            public static Color DeepIndigo = new Color32(54, 13, 117, 255);
            public static Color ToggleBackground = new Color32(20, 5, 46, 255);
            public static Color ForegroundNeutral = new Color32(77, 74, 89, 255);
            /// <summary>
            /// Inside Temp, White refers to this field, which hides the outer Colors.White.
            /// </summary>
            public static Color White = new Color32(255, 255, 255, 255);
            public static Color InvertedNeutral3 = new Color32(73, 31, 173, 255);
            public static Color ForegroundInvertedNeutral = new Color32(177, 175, 194, 255);
            public static Color BackgroundInvertedNeutral = new Color32(24, 10, 58, 255);
            public static Color BackgroundInvertedNeutral2 = new Color32(49, 21, 115, 255);
        }

        /// <summary>
        /// Inside this class, Black and White resolve to Workouts' own fields, not to the outer
        /// Colors properties.
        /// </summary>
        public static class Workouts
        {
            public static Color Background = new Color32(20, 20, 22, 255);
            public static Color TopBarBackground = new Color32(4, 14, 26, 255);
            public static Color Black = new Color(0f, 0f, 0f);
            /// <summary>
            /// Declared before the White field, which works because a property reads White only
            /// when accessed, after type initialization has assigned it.
            /// </summary>
            public static Color White24 { get { var color = White; color.a = 0.24f; return color; } }
            public static Color Black0 { get { var color = Black; color.a = 0f; return color; } }
            public static Color Black40 { get { var color = Black; color.a = 0.4f; return color; } }
            public static Color White40 { get { var color = White; color.a = 0.4f; return color; } }
            public static Color Surface = new Color32(35, 38, 47, 255);
            public static Color Black48 { get { var color = Black; color.a = 0.48f; return color; } }
            
            public static Color White = new Color(1f, 1f, 1f);
            public static Color White56 { get { var color = White; color.a = 0.56f; return color; } }
            public static Color White64 { get { var color = White; color.a = 0.64f; return color; } }

            public static Color Light = new Color32(217, 217, 217, 255);
            public static Color White80 { get { var color = White; color.a = 0.8f; return color; } }

            /// <summary>
            /// The five colors from Malachite to ImperialRed feed PowerGradient, in this order.
            /// </summary>
            public static Color Malachite = new Color32(113, 230, 101, 255);
            public static Color JuneBud = new Color32(183, 218, 51, 255);
            public static Color Jonquil = new Color32(252, 205, 0, 255);
            public static Color Pumpkin = new Color32(244, 120, 30, 255);
            public static Color ImperialRed = new Color32(236, 34, 59, 255);
            public static Color VioletCrayola = new Color32(146, 48, 131, 255);
            public static Color PersianBlue = new Color32(56, 61, 202, 255);

            /// <summary>
            /// Field initializers run in textual order, so the five source fields above are already
            /// assigned; moving this line above them would copy default Color values into the
            /// array. The array holds copies, so later reassignment of Malachite and the others
            /// does not reach it.
            /// </summary>
            public static Color[] PowerGradient = { Malachite, JuneBud, Jonquil, Pumpkin, ImperialRed };

            public static Color Black72 { get { var color = Black; color.a = 0.72f; return color; } }

            public static Color Black80 { get { var color = Black; color.a = 0.8f; return color; } }
            public static Color Black16 { get { var color = Black; color.a = 0.16f; return color; } }
            public static Color White16 { get { var color = White; color.a = 0.16f; return color; } }
            public static Color White8 { get { var color = White; color.a = 0.08f; return color; } }
            public static Color White0 { get { var color = White; color.a = 0f; return color; } }

            /// <summary>
            /// Returns Black when t is below 0.42 and White otherwise, e.g. t = 0.3 gives Black
            /// while 0.42 or 0.5 give White; any float is accepted, including values outside 0 to
            /// 1.
            /// </summary>
            public static Color GetPowerGradientFontColor(float t)
            {
                var blackTextThreshold = 0.42f;
                return t < blackTextThreshold ? Black : White;
            }

            /// <summary>
            /// Five ascending positions from 0 to 1, as many as PowerGradient has colors; the 0.42
            /// text threshold above falls between the third (0.33) and the fourth (0.5).
            /// </summary>
            public static float[] PowerGradientLocations =
            {
                0f,
                0.17f,
                0.33f,
                0.5f,
                1f
            };
        }
    }
}
