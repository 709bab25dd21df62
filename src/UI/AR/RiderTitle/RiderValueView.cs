/*
 * Draws a world-space stat row: a unit label, a horizontal fill bar and a value label, with the
 * bar centred and a label on each side. The bar's fill amount is the progress, and both labels
 * take their text colour from the bar's gradient sprite at that same position, so the colour
 * follows the value. Initialize sets a default 180 by 14 size and zero progress. TrimSize can fit
 * the row to its contents, and LayoutChildren places everything around the bar's centre.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PeldaRia.UI;

namespace Sydenor.UI.AR.RiderTitle
{
    public class RiderValueView : UIView
    {
        public Canvas CanvasComponent { get; private set; }
        public UILabel UnitLabel { get; private set; }
        public UIImageView ValueBar { get; private set; }
        public UILabel ValueLabel { get; private set; }

        private const float Space = 10;

        protected override void Initialize()
        {
            base.Initialize();

            CanvasComponent = AddComponent<Canvas>();
            CanvasComponent.renderMode = RenderMode.WorldSpace;

            UnitLabel = Create<UILabel>(transform, "UnitLabel");
            UnitLabel.Font = Fonts.WorkSansBlack;
            // The unit font size reuses Space, so changing the gap also changes this text size.
            UnitLabel.FontSize = Space;
            UnitLabel.Alignment = TextAnchor.MiddleRight;
            UnitLabel.TextComponent.fontMaterial.SetFloat(TMPro.ShaderUtilities.ID_FaceDilate, 0.2f);
            UnitLabel.OutlineWidth = 0.2f;

            ValueLabel = Create<UILabel>(transform, "ValueLabel");
            ValueLabel.Font = Fonts.WorkSansBlack;
            ValueLabel.FontSize = 14;
            ValueLabel.Alignment = TextAnchor.MiddleLeft;
            ValueLabel.TextComponent.fontMaterial.SetFloat(TMPro.ShaderUtilities.ID_FaceDilate, 0.2f);
            ValueLabel.OutlineWidth = 0.2f;

            ValueBar = Create<UIImageView>(transform, "ValueBar");
            ValueBar.Size = new Vector2(70, 5);
            ValueBar.BackgroundColor = new Color(0f, 0f, 0f, 0.75f);
            ValueBar.Image.PreserveAspect = false;
            ValueBar.Image.ImageType = Image.Type.Filled;
            ValueBar.Image.FillMethod = Image.FillMethod.Horizontal;
            ValueBar.Image.Sprite = Resources.Load<Sprite>("Images/color_gradient");
            ValueBar.SetCornerRadius(float.MaxValue);

            Size = new Vector2(180, 14);

            SetProgress(0f);
        }

        public void SetUnit(string unit)
        {
            UnitLabel.Text = unit;
        }

        public void SetValue(string value)
        {
            ValueLabel.Text = value;
        }

        public void SetProgress(float progress)
        {
            // Skips all work when the fill has not changed, which avoids sampling the texture
            // again.
            if (ValueBar.Image.FillAmount == progress)
            {
                return;
            }

            ValueBar.Image.FillAmount = progress;

            // Samples the gradient texture at the fill position along its horizontal middle;
            // progress 0.5 reads the colour halfway across.
            Color color = ValueBar.Image.Sprite.texture.GetPixelBilinear(progress, 0.5f);
            UnitLabel.Color = color;
            ValueLabel.Color = color;

            // Below 0.8 the outline is black, and from 0.8 up it is white. Only the unit label is
            // compared because this method sets both labels together.
            Color32 outlineColor = (progress < 0.8f) ? Color.black : Color.white;
            if (!UnitLabel.OutlineColor.Compare(outlineColor))
            {
                UnitLabel.OutlineColor = outlineColor;
                ValueLabel.OutlineColor = outlineColor;
            }
        }

        public void TrimSize()
        {
            UnitLabel.TrimSize();
            ValueLabel.TrimSize();

            // Both labels get the wider of the two widths so the bar stays in the middle: unit 30
            // and value 40 give 40 + 10 + 70 + 10 + 40 = 170.
            float labelWidth = Mathf.Max(UnitLabel.Width, ValueLabel.Width);
            UnitLabel.Width = labelWidth;
            ValueLabel.Width = labelWidth;

            Width = UnitLabel.Width + Space + ValueBar.Width + Space + ValueLabel.Width;
            Height = Mathf.Max(UnitLabel.Height, Mathf.Max(ValueLabel.Height, ValueBar.Height));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            ValueBar.Center = Size / 2f;
            // Each label fills the space between the bar and its own edge, less the gap. At 180
            // wide the 70-wide bar spans 55 to 125, which leaves 45 for each label.
            UnitLabel.Width = ValueBar.Left - Space;
            UnitLabel.Height = Height;
            UnitLabel.Right = ValueBar.Left - Space;
            UnitLabel.CenterY = 0.5f * Height;
            ValueLabel.Width = Width - ValueBar.Right - Space;
            ValueLabel.Height = Height;
            ValueLabel.Left = ValueBar.Right + Space;
            ValueLabel.CenterY = 0.5f * Height;
        }
    }
}
