/*
 * Creates and styles text labels. Every Create overload ends in the one taking a TMP font, which
 * sets the text, applies the default white color and normal style, centers the text and trims the
 * view to fit. SetStyle resets color, font, size and style together, so a custom color has to be
 * set after it. The Workouts styles change color, font, size and alignment but leave the font
 * style as it was.
 */
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    public static class LabelFactory
    {
        public static readonly Color DefaultColor = Colors.White;
        public const FontStyles DefaultFontStyle = FontStyles.Normal;

        public static UILabel Create(Transform parent, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            return Create(parent, null, fontSize, typeFace);
        }
        
        public static UILabel Create(Transform parent, int fontSize, TMP_FontAsset font)
        {
            return Create(parent, null, fontSize, font);
        }

        public static UILabel Create(Transform parent, string text, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            var font = Fonts.GetFont(fontSize, typeFace);
            return Create(parent, text, fontSize, font);
        }

        /// <summary>
        /// A null text keeps the label's existing text. TrimSize runs last, after the font and
        /// alignment are final.
        /// </summary>
        public static UILabel Create(Transform parent, string text, int fontSize, TMP_FontAsset font)
        {
            var view = UIRect.Create<UILabel>(parent);

            if (text != null)
                view.Text = text;

            view.Color = DefaultColor;
            
            SetStyle(view, fontSize, font);

            view.Alignment = TextAnchor.MiddleCenter;
            view.TrimSize();

            return view;
        }
        
        /// <summary>
        /// Uses the proportional face for the given size. Unlike Create, it assigns the text even
        /// when it is null.
        /// </summary>
        public static UIHyperlinkLabel CreateHyperlink(Transform parent, string text, int fontSize)
        {
            var view = UIRect.Create<UIHyperlinkLabel>(parent);

            view.Text = text;
            view.FontSize = fontSize;
            view.Color = DefaultColor;
            SetStyle(view, fontSize);
            view.Alignment = TextAnchor.MiddleCenter;
            view.TrimSize();

            return view;
        }

        /// <summary>
        /// Resolves the font asset from size and typeface, then defers to the font overload.
        /// </summary>
        public static void SetStyle(UILabel label, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            var font = Fonts.GetFont(fontSize, typeFace);
            SetStyle(label, fontSize, font);
        }

        public static void SetStyle(UILabel label, int fontSize, TMP_FontAsset font)
        {
            label.Color = DefaultColor;
            label.Font = font;
            label.FontSize = fontSize;
            label.FontStyle = DefaultFontStyle;
        }

        public static class Workouts
        {
            /// <summary>
            /// Sets a 32-point, left-aligned title style. FontStyle is not touched, so whatever was
            /// set before stays.
            /// </summary>
            public static void SetDialogTitleStyle(UILabel label)
            {
                label.Color = Colors.Workouts.White;
                label.Font = Fonts.Workouts.BarlowCondensed400;
                label.FontSize = 32;
                label.Alignment = TextAnchor.MiddleLeft;
            }

            /// <summary>
            /// Sets a 16-point, left-aligned message style, and likewise leaves FontStyle
            /// unchanged.
            /// </summary>
            public static void SetDialogMessageStyle(UILabel label)
            {
                label.Color = Colors.Workouts.Light;
                label.Font = Fonts.Workouts.Roboto400;
                label.FontSize = 16;
                label.Alignment = TextAnchor.MiddleLeft;
            }
        }
    }
}
