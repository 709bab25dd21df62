/*
 * Base for small rounded info cards: a 224×88 surface with a wrapping title label at the inset
 * top-left corner. Subclasses add their own value element and place it below the title in their
 * LayoutChildren, after calling this one so titleLabel.Bottom is current. SetTitle flags layout so
 * that the title is measured again.
 */
using PeldaRia;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.UserProfile.Info
{
    public class BaseInfoView : UIView
    {
        protected const float ReferenceWidth = 224f;
        protected const float ReferenceHeight = 88f;

        protected const float HorizontalInset = 24f;
        protected const float VerticalInset = 16f;

        protected UILabel titleLabel;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Surface;
            // The corner radius reuses the 16-point vertical inset.
            SetCornerRadius(VerticalInset);

            titleLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            titleLabel.name = nameof(titleLabel);
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Font = Fonts.Workouts.Roboto500;
            titleLabel.FontSize = 18f;
            titleLabel.Color = Colors.Workouts.Light;

            Size = new Vector2(ReferenceWidth, ReferenceHeight);
        }

        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // TrimSize fits the label to its text first; the width is then forced so the text
            // wraps inside the horizontal insets. For example, a 224-wide card gives 176.
            titleLabel.TrimSize();
            titleLabel.Width = Width - 48f; // HorizontalInset * 2
            titleLabel.Position = new Vector2(HorizontalInset, VerticalInset);
        }
    }
}
