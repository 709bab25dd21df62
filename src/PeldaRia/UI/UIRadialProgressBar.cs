using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A ring filled clockwise from the top to Value (0 to 1), over an optional background ring.
    /// </summary>
    public class UIRadialProgressBar : UIRect
    {
        private UIImage background;
        private UIImage fill;

        public float Value
        {
            get => fill.FillAmount;
            set => fill.FillAmount = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Sets the fill and background sprites (the background is hidden without one) and their
        /// colours.
        /// </summary>
        public void SetGraphics(Sprite fillSprite, Sprite backgroundSprite, Color fillColor, Color backgroundColor)
        {
            fill.Sprite = fillSprite;
            fill.Color = fillColor;
            background.Sprite = backgroundSprite;
            background.Color = backgroundColor;
            background.Active = backgroundSprite != null;
        }

        protected override void Initialize()
        {
            base.Initialize();
            background = Create<UIImage>(transform, "background");
            fill = Create<UIImage>(transform, "fill");
            fill.ImageType = Image.Type.Filled;
            fill.FillMethod = Image.FillMethod.Radial360;
            fill.FillOrigin = (int)Image.Origin360.Top;
            fill.FillClockwise = true;
            fill.FillAmount = 0;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            background.Size = Size;
            background.Position = Vector2.zero;
            fill.Size = Size;
            fill.Position = Vector2.zero;
        }
    }
}
