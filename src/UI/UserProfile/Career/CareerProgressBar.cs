/*
 * A single rounded track whose child fill view covers a fraction of its width. SetValue clamps the
 * value to 0..1, skips unchanged values and resizes the fill at once, and layout repeats the
 * sizing after resizes.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerProgressBar : UIView
    {
        private const float ReferenceHeight = 8f;

        private UIView progressView;
        private float value;
        
        protected override void Initialize()
        {
            base.Initialize();

            Height = ReferenceHeight;
            BackgroundColor = Colors.Workouts.White8;
            BorderColor = Colors.Workouts.White24;
            BorderWidth = 1f;

            progressView = UIRect.Create<UIView>(transform);
            progressView.name = "progressView";
            progressView.BackgroundColor = Colors.Workouts.Jonquil;
            
            // Called after progressView exists, since the override sets its radius too;
            // float.MaxValue asks for fully rounded ends.
            SetCornerRadius(float.MaxValue);
        }

        public void SetValue(float value)
        {
            value = Mathf.Clamp01(value);
            if (this.value == value)
                return;
            this.value = value;
            UpdateProgress();
        }

        public override void SetCornerRadius(float radius)
        {
            base.SetCornerRadius(radius);
            
            // The base receives float.MaxValue as given, but the fill gets half the height, 4 for
            // the 8-unit reference height.
            if (radius == float.MaxValue)
                radius = Height / 2f;
            
            progressView.SetCornerRadius(radius);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            progressView.Position = new Vector2(0, 0);
            progressView.Height = Height;
            UpdateProgress();
        }

        private void UpdateProgress()
        {
            // Fill width is the clamped value times the track width, e.g. 0.25 of 80 is 20.
            progressView.Width = value * Width;
        }
    }
}
