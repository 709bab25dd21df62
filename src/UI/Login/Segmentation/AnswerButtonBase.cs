/*
 * A tappable answer row. Subclasses supply the row height, the icon size and the font size.
 * Initialize builds a left icon, a label and a right chevron on a rounded light-gray background.
 * Set fills in the icon and text and flags a relayout, and LayoutChildren centers all three
 * children vertically between the side insets. Set writes to the child views that Initialize
 * creates, so it has to run after Initialize.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AnswerButtonBase : UIButton
    {
        /// <summary>
        /// The same 24-pixel margin is used for the icon's left edge and the chevron's right edge.
        /// </summary>
        private const int SideInset = 24;
        private const string ChevronIconPath = "Images/Icons/icon-chevron-right";
        
        private UIImage answerIcon;
        private UILabel answerLabel;
        private UIImage chevronIcon;

        protected abstract int GetViewHeight();
        protected abstract int GetIconSize();
        protected abstract int GetFontSize();

        protected override void Initialize()
        {
            base.Initialize();

            Height = GetViewHeight();
            SetCornerRadius(16);
            BackgroundColor = Colors.LightGray;

            answerIcon = UIRect.Create<UIImage>(transform);
            answerIcon.name = "answerIcon";
            answerIcon.Color = Colors.Black40;
            answerIcon.Size = new Vector2(GetIconSize(), GetIconSize());
            
            answerLabel = LabelFactory.Create(transform, GetFontSize(), Fonts.WorkSansBlack);
            answerLabel.name = "answerLabel";
            answerLabel.Color = Colors.Black;

            chevronIcon = UIRect.Create<UIImage>(transform);
            chevronIcon.name = "chevronIcon";
            chevronIcon.Sprite = Resources.Load<Sprite>(ChevronIconPath);
            // The chevron is shown at half the pixel size of its sprite.
            chevronIcon.Size = chevronIcon.NativeSize / 2;
            chevronIcon.Color = Colors.Black;

            this.AddComponent<MouseOverPointer>();
        }

        public void Set(string iconPath, string answerText)
        {
            answerIcon.Sprite = Resources.Load<Sprite>(iconPath);
            answerLabel.Text = answerText;
            
            // The new text changes the label's width, so layout must run again for TrimSize to fit
            // the label to it.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With the desktop height of 80 and a 40-pixel icon, the icon is centered at 40 and
            // spans 20 to 60.
            answerIcon.CenterY = Height / 2;
            answerIcon.Left = SideInset;

            answerLabel.TrimSize();
            answerLabel.CenterY = Height / 2;
            // The label starts 24 pixels after the icon: on desktop the icon covers 24 to 64, so
            // the label begins at 88.
            answerLabel.Left = answerIcon.Right + 24;

            chevronIcon.CenterY = Height / 2;
            chevronIcon.Right = Width - SideInset;
        }
    }
}
