/*
 * Shows scan progress as a bar, a rider image that slides along the bar, and a large percentage
 * label below it. Setting Value updates the bar fraction and the label text and only marks the
 * view for relayout. LayoutChildren then stacks the three parts and moves the image to the bar's
 * filled end. The two ProgressBarCenter setters move the whole view so that the bar, not the view,
 * ends up centered on the given point.
 */
using PeldaRia.Utils.Formatters;
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using static Sydenor.Utils.Units;

namespace Sydenor.UI.Device
{
    public class AutoscanProgressView : UIView
    {
        private const string LoadingBikerPath = "Images/loadingBiker";

        private const int ContentWidth = 355;
        private const int Space = 10;
        private const int PercentLabelSpace = 31;

        private UIImage image;
        private UIProgressBar bar;
        private UILabel percentLabel;

        protected override void Initialize()
        {
            base.Initialize();

            Width = ContentWidth;

            image = UIRect.Create<UIImage>(transform, nameof(image));
            image.Sprite = Resources.Load<Sprite>(LoadingBikerPath);
            image.Size = image.NativeSize * 0.5f;

            bar = ProgressBarFactory.Create(transform);
            bar.name = nameof(bar);
            bar.Width = Width - image.Width;

            percentLabel = LabelFactory.Create(transform, 54, FontTypeFace.Monospaced);
            percentLabel.name = nameof(percentLabel);
            percentLabel.Size = new Vector2(ContentWidth, 38);
            percentLabel.Alignment = TextAnchor.MiddleCenter;

            // The height is fixed here and is not recomputed later: the image, a 10 gap, the bar,
            // a 31 gap and the label, stacked in that order.
            Height = image.Height + Space + bar.Height + PercentLabelSpace + percentLabel.Height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.Top = 0;
            bar.Top = image.Bottom + Space;
            percentLabel.Top = bar.Bottom + PercentLabelSpace;

            // Bar.Value is a 0–1 fraction, so the image's center follows the filled end of the
            // bar.
            image.CenterX = bar.Left + (bar.Width * bar.Value);
            bar.CenterX = Width * 0.5f;
            percentLabel.CenterX = Width * 0.5f;

            // This forces the bar to lay out its own children now, so its fill matches the Value
            // set since the last pass.
            bar.NeedsLayoutChildren = true;
            bar.LayoutChildrenIfNeeded();
        }

        public float ProgressBarCenterX
        {
            // The view is shifted by the bar's offset from the view's center. With width 355 and
            // bar.CenterX 177.5 the offset is zero, so CenterX becomes the given value.
            set => CenterX = value + (Width * 0.5f - bar.CenterX);
        }

        public float ProgressBarCenterY
        {
            set => CenterY = value + (Height * 0.5f - bar.CenterY);
        }

        public float Value
        {
            set
            {
                // The incoming value is a percentage, and the bar takes a fraction: 50 becomes
                // 0.5.
                bar.Value = value * 0.01f;
                percentLabel.Text = PercentFormatter.Format(value, UnitFormat.Style2);

                NeedsLayoutChildren = true;
            }
        }
    }
}
