/*
 * A menu entry view: a round white button with a light-gray caption under it, inside a fixed 90 by
 * 145 box. Callers set the click action, icon and label after creation. The button's listener
 * reads ButtonClickAction at click time, so the action can be assigned or replaced later.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class MenuButtonView : UIView
    {
        private const int LabelOffset = 15;
        private const float LabelWidthOffset = 10f;

        private UILabel Label;

        public System.Action ButtonClickAction { get; set; }

        public UIButton Button { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Button = ButtonFactory.CreateWhite(transform, null, null, ButtonSize.Large, ButtonStyle.Round);
            // A null action makes the click do nothing.
            Button.OnClick.AddListener(() => { ButtonClickAction?.Invoke(); });

            Label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            Label.name = "Label";
            Label.Color = Colors.LightGray;
            Label.Alignment = TextAnchor.UpperCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Size = new UnityEngine.Vector2(90, 145);

            Button.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
            Button.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);

            Label.Width = Button.Width + LabelWidthOffset;
            // The caption fills the height left under the button, minus the 15-pixel gap.
            Label.Height = Height - Button.Height - LabelOffset;

            var position = Label.Position;
            position.y = Button.Position.y + Button.Height + LabelOffset;
            // The label is shifted left 5 pixels, half of its 10 extra pixels of width, so it
            // stays centered under the button.
            position.x = Button.Position.x - 5;

            Label.Position = position;
        }

        public void SetButtonIcon(UnityEngine.Sprite icon)
        {
            Button.Image.Color = Colors.Black;
            Button.Icon = icon;
            // The icon is shown at half its native size.
            Button.Image.Size = Button.Image.NativeSize / 2;
        }

        public void SetButtonLabel(string label)
        {
            Label.Text = label;
            SetOverflow();
        }

        private void SetOverflow()
        {
            // A short caption may overflow onto one line; a caption at or above 1.25 times the
            // button width keeps the default wrapping. For a 60-pixel button the limit is 75.
            if (Label.GetTrimmedSize().x < 1.25f * Button.Width)
            {
                Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            }
        }
    }
}
