/*
 * Creates image-with-label views. Every overload ends in the one that takes a TMP font; where no
 * font is given, one is resolved from the size and typeface.
 */
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    public static class ImageLabelFactory
    {
        /// <summary>
        /// Creates the view with no sprite and no text; only the font is chosen.
        /// </summary>
        public static UIImageLabel Create(Transform parent, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            return Create(parent, null, null, fontSize, typeFace);
        }

        public static UIImageLabel Create(Transform parent, int fontSize, TMP_FontAsset font)
        {
            return Create(parent, null, null, fontSize, font);
        }

        public static UIImageLabel Create(Transform parent, Sprite sprite, string text = null, int fontSize = 16,
            FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            var font = Fonts.GetFont(fontSize, typeFace);
            return Create(parent, sprite, text, fontSize, font);
        }

        /// <summary>
        /// A null sprite or text leaves the view's own default. The style is applied before
        /// TrimSize, so the view is trimmed to the final font and font size.
        /// </summary>
        public static UIImageLabel Create(Transform parent, Sprite sprite, string text, int fontSize, TMP_FontAsset font)
        {
            var view = UIRect.Create<UIImageLabel>(parent);
            
            if (text != null)
                view.Text = text;

            if (sprite != null)
                view.Sprite = sprite;

            LabelFactory.SetStyle(view.Label, fontSize, font);
            view.TrimSize();
            
            return view;
        }
    }
}
