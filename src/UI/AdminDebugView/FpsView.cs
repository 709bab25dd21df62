/*
 * Shows frames per second as whole numbers in a 120 by 36 rounded, half-transparent black box; the
 * FpsViewController added in Awake supplies the values through SetFps.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.AdminDebugView
{
    public class FpsView : PeldaRia.UI.UIView
    {
        private FpsViewController controller;
        private UILabel fpsLabel;

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<FpsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(120, 36);
            BackgroundColor = Colors.Black50;
            SetCornerRadius(12);

            // Label
            fpsLabel = Create<UILabel>(transform, "fpsLabel");
            fpsLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Center;
            fpsLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Geometry;
            fpsLabel.Color = Colors.White;
            // NOTE: Bigger font is used for calculation of sizes, so
            // the text fits and is readable in all cases.
            fpsLabel.FontSize = 25;
            fpsLabel.FontSizeMin = 15;
            fpsLabel.FontSizeMax = 25;
            // The font is picked for the largest size, 25, in the monospaced face; auto sizing may
            // then shrink the text down to 15 without wrapping.
            fpsLabel.Font = Fonts.GetFont((int)fpsLabel.FontSize, FontTypeFace.Monospaced);
            fpsLabel.EnableAutoSizing = true;
            fpsLabel.EnableWordWrapping = false;
            fpsLabel.OverflowMode = TMPro.TextOverflowModes.Overflow;
        }

        public void SetFps(double value)
        {
            // F0 rounds to a whole number, so 59.6 becomes FPS:60.
            fpsLabel.Text = $"FPS:{value:F0}";
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The label covers the whole box, so the centred text sits in its middle.
            fpsLabel.Size = Size;
            fpsLabel.Position = Vector2.zero;
        }
    }
}
