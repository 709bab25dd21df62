/*
 * Draws a horizontal progress bar: an 8-unit-tall rounded track holding an inner fill inset by 2
 * units on each side, with the fill's width following Progress.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class ProgressBar : UIView
    {
        private const float Thickness = 8.0f;
        private const float BorderThickness = 2.0f;

        private static Color Background => Colors.Workouts.White24;
        private static Color Foreground => Colors.Workouts.Malachite;

        private float progress;

        public float Progress
        {
            get => progress;
            set
            {
                // Values are clamped to 0..1, so 1.5 is stored as 1 and -0.2 as 0.
                progress = Mathf.Clamp01(value);
                NeedsLayoutChildren = true;
            }
        }

        private UIView bar;

        protected override void Initialize()
        {
            base.Initialize();

            bar = Create<UIView>(transform, "bar");

            Height = Thickness;

            // The fill is 8 − 2×2 = 4 tall. Corner radii of half of each height give both shapes
            // fully rounded ends.
            bar.Height = Thickness - BorderThickness * 2;

            bar.Left = BorderThickness;
            bar.Top = BorderThickness;
            
            SetCornerRadius(Height * 0.5f);
            bar.SetCornerRadius(bar.Height * 0.5f);
            
            BackgroundColor = Background;
            bar.BackgroundColor = Foreground;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The fill spans the inner width scaled by progress; Width 204 at progress 0.5 gives
            // (204 − 4) × 0.5 = 100.
            bar.Width = (Width - BorderThickness * 2) * progress;
        }
    }
}
