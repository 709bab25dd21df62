using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A bar whose FillView covers the Value (0 to 1) part of its width from the left.
    /// </summary>
    public class UIProgressBar : UIView
    {
        private float value;

        public UIView FillView { get; private set; }

        public float Value
        {
            get => value;
            set
            {
                this.value = Mathf.Clamp01(value);
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            FillView = Create<UIView>(transform, "FillView");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            FillView.Size = new Vector2(Width * value, Height);
            FillView.Position = Vector2.zero;
        }
    }

    /// <summary>
    /// Creates progress bars with the standard look: a faint track and a white fill with round
    /// ends.
    /// </summary>
    public static class ProgressBarFactory
    {
        public const float Height = 6;

        public static UIProgressBar Create(Transform parent)
        {
            var bar = UIRect.Create<UIProgressBar>(parent);
            bar.Height = Height;
            bar.BackgroundColor = new Color(1, 1, 1, 0.2f);
            bar.SetCornerRadius(Height / 2);
            bar.FillView.BackgroundColor = Color.white;
            bar.FillView.SetCornerRadius(Height / 2);
            return bar;
        }
    }
}
