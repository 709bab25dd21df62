/*
 * A rounded white card with a numbered circle on the left, a line of text in the middle and an
 * optional image on the right. Subclasses supply the card height, both icon sizes and the font
 * size. Initialize builds the three children and turns off the card's own button component. Set
 * fills in the text and loads or hides the right image, and LayoutChildren places everything
 * around the vertical center.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AutoscanCheckCardBase : UIButton
    {
        private const int SideInset = 24;
        
        /// <summary>
        /// Public so the owning screen can recolor this image and switch its Active state after
        /// Set.
        /// </summary>
        public UIImage IconRight;

        private UIImageLabel iconLeft;
        private UILabel answerLabel;

        protected abstract int GetViewHeight();
        protected abstract Vector2 GetLeftIconSize();
        protected abstract Vector2 GetRightIconSize();
        protected abstract int GetFontSize();

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);
            BackgroundColor = Colors.White;
            Height = GetViewHeight();
            ButtonComponent.enabled = false;

            iconLeft = ImageLabelFactory.Create(transform, GetFontSize(), Fonts.WorkSansBlack);
            iconLeft.name = "iconLeft";
            iconLeft.Label.Color = Colors.Black40;
            iconLeft.BackgroundColor = Colors.Black8;
            iconLeft.Size = GetLeftIconSize();
            iconLeft.SetCornerRadius(float.MaxValue);

            answerLabel = LabelFactory.Create(transform, GetFontSize(), Fonts.WorkSansBlack);
            answerLabel.name = "answerLabel";
            answerLabel.Color = Colors.Black;
            answerLabel.Alignment = TextAnchor.MiddleLeft;
            // The label can shrink its text to fit, but never past the card's configured font
            // size.
            answerLabel.EnableAutoSizing = true;
            answerLabel.FontSizeMax = GetFontSize();

            IconRight = UIRect.Create<UIImage>(transform);
            IconRight.name = "IconRight";
            IconRight.Size = GetRightIconSize();
        }

        public void Set(string leftIconText, string rightIconPath, string answerText)
        {
            iconLeft.Text = leftIconText;

            // A null or empty path hides the right image. Any other path loads the sprite from
            // Resources and activates the image.
            if (string.IsNullOrEmpty(rightIconPath))
            {
                IconRight.Hidden = true;
            }
            else
            {
                IconRight.Sprite = Resources.Load<Sprite>(rightIconPath);
                IconRight.Active = true;
            }
            
            answerLabel.Text = answerText;
            
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            iconLeft.Label.TrimSize();
            iconLeft.CenterY = Height / 2;
            iconLeft.Left = SideInset;

            // The 96 pixels cover four 24-pixel gaps: the left inset, icon to label, label to
            // right icon, and the right inset. For example, a 1000-wide desktop card gives 1000 -
            // 40 - 32 - 96 = 832. The right icon's width is subtracted whether or not it is shown.
            answerLabel.Width = Width - iconLeft.Width - IconRight.Width - 96;
            answerLabel.TrimHeight();
            answerLabel.CenterY = Height / 2;
            answerLabel.Left = iconLeft.Right + 24;

            IconRight.CenterY = Height / 2;
            IconRight.Right = Width - SideInset;
        }
    }
}
