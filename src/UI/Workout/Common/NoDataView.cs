/*
 * Shows a "no data" placeholder: an illustration with an optional message centred below it. The
 * label is created only on the first SetLabel call, so the sizing and layout steps check whether
 * it exists. A positive MaxWidth caps both the label width, at which point the text wraps, and the
 * view width set by TrimSize.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class NoDataView : UIRect
    {
        private const float Spacing = 24;
        
        private UIImage image;
        private UILabel label;
        
        public float MaxWidth { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            image = UIRect.Create<UIImage>(transform);
            image.Sprite = Resources.Load<Sprite>("Images/Workouts/ilu-empty-state-no-data");
            image.Size = image.NativeSize / 2f;
        }

        public void SetLabel(string text)
        {
            // Unity's object-to-bool conversion is false while the label has not been created yet,
            // so the label is built and styled only once.
            if (!label)
            {
                label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
                // Wrapping lets the text break into several lines when TrimLabelSize limits the
                // label to MaxWidth.
                label.HorizontalOverflow = HorizontalWrapMode.Wrap;
                label.Alignment = TextAnchor.MiddleCenter;
                label.Font = Fonts.Workouts.Roboto400;
                label.FontSize = 18;
                label.Color = Colors.Workouts.Light;
            }

            label.Text = text;
            TrimLabelSize();
            
            NeedsLayoutChildren = true;
        }

        public void TrimSize()
        {
            TrimLabelSize();

            float contentWidth = GetContentWidth();
            // With MaxWidth 300 and content 420 wide, Width becomes 300; a MaxWidth of 0 or less
            // turns the cap off.
            if (MaxWidth > 0 && contentWidth > MaxWidth)
            {
                Width = MaxWidth;
            }
            else
            {
                Width = contentWidth;
            }

            Height = GetContentHeight();
        }

        private void TrimLabelSize()
        {
            if (!label) return;
            
            label.TrimSize();
            
            // The label is first fitted without a limit and is re-fitted with MaxWidth as the
            // limit only when it came out wider than that.
            if (MaxWidth > 0 && label.Width > MaxWidth)
            {
                label.TrimSize(MaxWidth);
            }
        }

        private float GetContentWidth()
        {
            if (label)
            {
                return Mathf.Max(image.Width, label.Width);
            }

            return image.Width;
        }

        private float GetContentHeight()
        {
            var contentHeight = image.Height;
            if (label)
            {
                // The gap is added only together with the label, so without a message the content
                // height equals the image height.
                contentHeight += label.Height + Spacing;
            }

            return contentHeight;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.CenterX = Width * 0.5f;
            // Vertical centring works as in the error view: spare height is split evenly above and
            // below the content.
            image.Top = (Height - GetContentHeight()) / 2;

            if (label)
            {
                label.CenterX = Width * 0.5f;
                label.Top = image.Bottom + Spacing;
            }
        }
    }
}
