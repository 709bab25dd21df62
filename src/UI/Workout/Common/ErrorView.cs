/*
 * Builds an error placeholder with an illustration, a single-line message and a retry button,
 * stacked vertically and centred horizontally. Initialize creates all three children with default
 * text, and SetLabel and SetButtonAction let callers replace the message and the click handler.
 * TrimSize sizes the view to fit this content. LayoutChildren centres the stack inside whatever
 * size the view has at that point.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class ErrorView : UIRect
    {
        private const float Spacing = 24;
        
        protected UIButton button;
        protected UIImage image;
        protected UILabel label;

        protected override void Initialize()
        {
            base.Initialize();

            image = UIRect.Create<UIImage>(transform);
            image.Sprite = Resources.Load<Sprite>("Images/Workouts/ilu-empty-state-error");
            // The illustration is shown at half its native size, so a 320×240 sprite appears at
            // 160×120.
            image.Size = image.NativeSize / 2f;

            label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            // Overflow keeps the message on one line, so a long text widens the label and, after
            // TrimSize, widens the whole view.
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.Alignment = TextAnchor.MiddleCenter;
            label.Font = Fonts.Workouts.Roboto400;
            label.FontSize = 18;
            label.Color = Colors.Workouts.Light;
            label.Text = I18n.Workout.Get("anErrorHasOccured");
            label.TrimSize();

            button = ButtonFactory.Create(transform, I18n.General.Get("tryAgainButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            button.BackgroundColor = Colors.Workouts.Jonquil;
            button.SetCornerRadius(4);
            button.Label.Font = Fonts.Workouts.Roboto700;
            button.Label.FontSize = 16;
            button.Label.Color = Colors.Workouts.Black;
            button.LeftInset = 16;
            button.RightInset = 16;
            button.MinWidth = 44;
            button.SetPreferredWidth();
            button.Height = 40;
        }

        public void SetLabel(string text)
        {
            label.Text = text;
            label.TrimSize();
            
            // Only requests a relayout so the button moves below the label's new height; the
            // view's own size stays the same until TrimSize is called.
            NeedsLayoutChildren = true;
        }

        public void SetButtonAction(Action action)
        {
            // Clearing existing listeners first means each call replaces the previous action
            // instead of adding another handler.
            button.OnClick.RemoveAllListeners();
            button.OnClick.AddListener(() => action());
        }

        public void TrimSize()
        {
            Width = GetContentWidth();
            Height = GetContentHeight();
        }

        public UIButton GetButton()
        {
            return button;
        }
        
        private float GetContentWidth()
        {
            return Mathf.Max(image.Width, label.Width, button.Width);
        }

        private float GetContentHeight()
        {
            // The height is the three children plus two gaps; an image 120 tall, a label 22 tall
            // and the button at 40 give 120 + 22 + 40 + 48 = 230.
            return image.Height + label.Height + button.Height + Spacing * 2;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.CenterX = Width * 0.5f;
            // When the view is taller than its content, half of the spare height goes above the
            // image. After TrimSize this offset is 0.
            image.Top = (Height - GetContentHeight()) / 2;

            label.CenterX = Width * 0.5f;
            label.Top = image.Bottom + Spacing;
            
            button.CenterX = Width * 0.5f;
            button.Top = label.Bottom + Spacing;
        }
    }
}
