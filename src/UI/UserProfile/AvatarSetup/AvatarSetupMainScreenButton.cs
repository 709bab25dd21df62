/*
 * Draws one row of the avatar setup list: the category title on the left and, toward the right, an
 * optional color swatch, the chosen item's name and a chevron or lock icon. Set stores the
 * category Id, the title and the click action; SetContent then updates the chosen item, the swatch
 * and the lock state and lays out the row again. A click passes the category Id and the title back
 * to the stored action.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenButton : UIButton
    {
        private const string ChevronIconPath = "Images/Workouts/Icons/icon-chevron";
        private const string LockIconPath = "Images/Workouts/Icons/icon-lock";
        private const float HorizontalInsetLeft = 24.0f;
        private const float HorizontalInsetRight = 32.0f;
        private const float HorizontalSpacing = 16.0f;

        public string AvatarCategoryId { get; private set; }

        private UIRawImage arrowImage;
        private UIRawImage lockImage;
        private UILabel itemTypeLabel;
        private UILabel itemNameLabel;
        private UIView colorIcon;

        /// <summary>
        /// Receives the category Id and the title on click; it stays null until Set runs, so
        /// earlier clicks do nothing.
        /// </summary>
        private Action<string, string> selectAction;

        protected override void Initialize()
        {
            base.Initialize();

            Height = 72.0f;

            itemTypeLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto400);
            itemTypeLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;

            itemNameLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
            itemNameLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;

            BackgroundColor = Colors.Workouts.Surface;
            // The 16-unit spacing constant also serves as the corner radius.
            SetCornerRadius(HorizontalSpacing);

            colorIcon = UIRect.Create<UIView>(transform);
            // The swatch is a 24 by 24 square with radius 12, so it renders as a bordered circle.
            colorIcon.Size = new Vector2(HorizontalInsetLeft, HorizontalInsetLeft);
            colorIcon.SetCornerRadius(12.0f);
            colorIcon.BorderWidth = 2.0f;
            colorIcon.BorderColor = Colors.White40;

            arrowImage = UIRect.Create<UIRawImage>(transform, nameof(arrowImage));
            arrowImage.Texture = Resources.Load<Texture>(ChevronIconPath);
            // Both icons are shown at half their texture size.
            arrowImage.Size = arrowImage.NativeSize / 2.0f;

            
            lockImage = UIRect.Create<UIRawImage>(transform, nameof(lockImage));
            lockImage.Texture = Resources.Load<Texture>(LockIconPath);
            lockImage.Size = lockImage.NativeSize / 2.0f;

            OnClick.AddListener(() =>
            {
                // The second argument is the category title in the left label, not the chosen
                // item's name.
                selectAction?.Invoke(AvatarCategoryId, itemTypeLabel.Text);
            });

            this.AddComponent<MouseOverPointer>();
        }

        public void Set(Action<string, string> action, string id, string title)
        {
            selectAction = action;
            AvatarCategoryId = id;

            itemTypeLabel.Text = title;
            itemTypeLabel.TrimSize();
        }

        public void SetContent(string chosenItemName, bool allowsColorChange, Color color, bool locked)
        {
            if (locked)
            {
                // A locked item makes the whole row unclickable, greys it out and swaps the
                // chevron for the lock icon; the two icons share one position.
                Interactable = false;
                BackgroundColor = Colors.Workouts.White24;
                itemNameLabel.Color = Colors.White80;
                lockImage.Hidden = false;
                arrowImage.Hidden = true;
            }
            else
            {
                Interactable = true;
                BackgroundColor = Colors.Workouts.Surface;
                itemNameLabel.Color = Colors.White;
                lockImage.Hidden = true;
                arrowImage.Hidden = false;
            }

            // The swatch appears only for colorable categories; otherwise the color passed in is
            // ignored.
            if (allowsColorChange)
            {
                colorIcon.BackgroundColor = color;
                colorIcon.Hidden = false;
            }
            else
            {
                colorIcon.Hidden = true;
            }

            itemNameLabel.Text = chosenItemName;
            itemNameLabel.TrimSize();

            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            /// View               : type                                                  name           arrow   |  lock
            arrowImage.Right        = Width - HorizontalInsetRight;
            lockImage.Right         = Width - HorizontalInsetRight;
            itemTypeLabel.Left      = HorizontalInsetLeft;
            // The right side is a chain: the name ends 32 units left of the chevron and the swatch
            // ends 16 units left of the name, so a longer name pushes the swatch further left; the
            // chevron's position is used even while the lock shows.
            itemNameLabel.Right     = arrowImage.Left - HorizontalInsetRight;
            colorIcon.Right         = itemNameLabel.Left - HorizontalSpacing;

            // All elements are vertically centered in the 72-unit row.
            itemTypeLabel.CenterY = itemNameLabel.CenterY = colorIcon.CenterY = arrowImage.CenterY = lockImage.CenterY = Height * 0.5f;
        }
    }
}
