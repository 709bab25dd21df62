/*
 * Draws an effort badge: a bar with a 45°-rotated square at its left end, a white pair of shapes
 * underneath and a coloured pair on top, holding a percentage and a fixed caption. SetEffort
 * writes the percentage and recolours the coloured pair. TrimSize has to follow it so the bar
 * widths match the new text, and LayoutChildren then places the pieces.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
    public class EffortViewLabel : PeldaRia.UI.UIRect
    {
        private UIView backgroundArrow;
        private UIView background;
        private UIView foregroundArrow;
        private UIView foreground;
        private UILabel valueLabel;
        private UILabel label;

        private const float ViewHeight = 40f;

        protected override void Initialize()
        {
            base.Initialize();
            
            RectTransform.pivot = new Vector2(0f, 0.5f);

            // A square of side 40/√2 ≈ 28.3 rotated 45° has a diagonal of 40, so the arrow's
            // point-to-point height equals ViewHeight.
            backgroundArrow = Create<UIView>(transform, null);
            backgroundArrow.Size = new Vector2(ViewHeight / Mathf.Sqrt(2f), ViewHeight / Mathf.Sqrt(2f));
            backgroundArrow.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            backgroundArrow.RectTransform.Rotate(0, 0, 45f);
            backgroundArrow.BackgroundColor = Colors.Workouts.White;
            backgroundArrow.name = "backgroundArrow";

            background = Create<UIView>(transform, null);
            background.RectTransform.pivot = new Vector2(0.0f, 0.5f);
            background.Size = new Vector2(100, ViewHeight);
            background.BackgroundColor = Colors.Workouts.White;
            background.CornerRadius = new Vector4(0f, 4f, 4f, 0f);
            background.name = "background";

            // Children are created back to front, and Unity UI draws later siblings over earlier
            // ones, so the coloured pair covers the white pair and leaves a thin white edge. This
            // square is 2 smaller per side, a diagonal of about 37.2 against the 36-high bar.
            foregroundArrow = Create<UIView>(transform, null);
            foregroundArrow.Size = new Vector2(ViewHeight / Mathf.Sqrt(2f) - 2f,
                ViewHeight / Mathf.Sqrt(2f) - 2f);
            foregroundArrow.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            foregroundArrow.RectTransform.Rotate(0, 0, 45f);
            foregroundArrow.BackgroundColor = Colors.Workouts.Malachite;
            foregroundArrow.name = "foregroundArrow";

            foreground = Create<UIView>(transform, null);
            foreground.RectTransform.pivot = new Vector2(0f, 0.5f);
            foreground.Size = new Vector2(background.Width - 3f, 36f);
            foreground.BackgroundColor = Colors.Workouts.Malachite;
            foreground.CornerRadius = new Vector4(0f, 4f, 4f, 0f);
            foreground.name = "foreground";

            valueLabel = LabelFactory.Create(foreground.transform, 20, Fonts.Workouts.Roboto900);
            valueLabel.name = "valueLabel";
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            valueLabel.Color = Colors.Workouts.Black;

            label = LabelFactory.Create(foreground.transform, 16, Fonts.Workouts.Roboto900);
            label.name = "label";
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.Color = Colors.Workouts.Black;

            // The caption text is set only here, so it is measured once; TrimSize re-measures only
            // valueLabel.
            label.Text = I18n.Workout.Get("effort").ToUpper();
            label.TrimSize();
        }

        public void SetEffort(float effort)
        {
            // The cast truncates, so 0.999 shows "99%" and 1.25 shows "125%".
            valueLabel.Text = string.Format("{0}%", (int)(effort * 100));
            const float e = 0.20000002f;
            // The gradient position is the distance from 100% divided by about 0.2: effort 0.9 or
            // 1.1 gives 0.5, effort 1.0 gives 0, and 0.8 or 1.2 reaches 1.
            Color color = Graphics2DUtils.GetLinearGradientColor(
                Colors.Workouts.PowerGradient, Colors.Workouts.PowerGradientLocations, Mathf.Abs(1 - effort) / e);
            foregroundArrow.BackgroundColor = color;
            foreground.BackgroundColor = color;
        }

        public void TrimSize()
        {
            valueLabel.TrimSize();

            Height = ViewHeight;
            // The 2 matches the gap LayoutChildren leaves between number and caption. With a
            // number 40 wide and a caption 60 wide, Width is 134, background 118 and foreground
            // 114.
            Width = 4f + valueLabel.Width + 2f + label.Width + 28f;
            background.Width = 4f + valueLabel.Width + 2f + label.Width + 8f + 4f;
            foreground.Width = background.Width - 4f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            backgroundArrow.Position = new Vector2(20f, 20f);
            background.Position = backgroundArrow.Position;
            foregroundArrow.Position = new Vector2(21f, 20f);
            foreground.Position = foregroundArrow.Position;
            // The smaller caption sits 2 to the right of the number, the same 2 counted in
            // TrimSize, with its bottom 1 above the number's bottom.
            valueLabel.Layout(0.0f, 0.5f, 0.0f, 0.5f, 4f, 0.0f, 0.0f, 0.0f);
            label.Bottom = valueLabel.Bottom - 1f;
            label.Left = valueLabel.Right + 2f;
        }
    }
}
