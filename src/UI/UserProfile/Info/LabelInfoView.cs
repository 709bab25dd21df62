/*
 * Info card that pairs the inherited title with a larger, bold, white value label. SetValue flags
 * layout, and LayoutChildren places the value beneath the title in the card's remaining height.
 */
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.UserProfile.Info
{
    public class LabelInfoView : BaseInfoView
    {
        private UILabel valueLabel;

        protected override void Initialize()
        {
            base.Initialize();

            valueLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            valueLabel.name = nameof(valueLabel);
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            valueLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            valueLabel.Alignment = TextAnchor.MiddleLeft;
            valueLabel.Font = Fonts.Workouts.Roboto700;
            valueLabel.FontSize = 24f;
            valueLabel.Color = Colors.Workouts.White;
        }
        
        public void SetValue(string value)
        {
            valueLabel.Text = value;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            valueLabel.TrimSize();
            // The same wrap width as the title: the card width less both 24-point insets.
            valueLabel.Width = Width - 48f; // HorizontalInset * 2
            valueLabel.Left = HorizontalInset;
            // Vertically centred between the title's bottom and 8 points above the card's bottom.
            // For example, a title bottom of 40 on an 88-high card centres the value at 60.
            valueLabel.CenterY = (titleLabel.Bottom + Height - 8f) / 2f;
        }
    }
}
