/*
 * Mobile layout for marketing dialogs. When an image is present it sits at a fixed 400×300 on the
 * left, and the title, message and buttons fill a 450-wide text column to its right. AdjustHeight
 * builds the width and height up from the insets, and LayoutChildren places each element to match
 * those totals.
 */
using System.Linq;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Events;
using UnityEngine;

namespace Sydenor.UI.Dialog.Marketing
{
    public class MarketingDialogMobile : MarketingDialogBase
    {
        private const float TextWidth = 450;
        private static readonly Vector2 ImageSize = new Vector2(400, 300);

        protected override void AdjustHeight()
        {
            imageView.Size = ImageSize;

            Width = Insets.leftRight;
            Height = Insets.topBottom;

            // The labels wrap to the 450 column width, and their heights come from the wrapped
            // text.
            if (IsTitle)
                titleLabel.TrimSize(TextWidth);
            if (IsMessage)
                messageLabel.TrimSize(TextWidth);

            if (IsImage)
            {
                Width += imageView.Width;
                // With an image, the height counts only the image's 300 and not the text column.
                Height += ImageSize.y;
            }
            else
            {
                if (IsTitle) Height += titleLabel.Height;
                if (IsMessage) Height += messageLabel.Height;
                if (IsTitle && IsMessage) Height += SmallSpacing;
            }

            // Button height is added unless there is both an image and some text, since && binds
            // tighter than ||. With an image and text, the buttons are bottom-aligned inside the
            // image's height instead.
            if (!IsTitle && !IsMessage || !IsImage)
            {
                Height += Spacing + ((buttons.Count > 0) ? buttons.Max(button => button.Height) : 0);
            }

            if (IsTitle || IsMessage)
            {
                // Example: 64 of insets + 400 image + 32 spacing + 450 text = 946 wide.
                Width += TextWidth;
                if (IsImage) Width += Spacing;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            imageView.Top = Insets.top;
            imageView.Left = Insets.left;


            // The text column starts right of the image only when both the image and some text are
            // present; otherwise it starts at the left inset.
            var textLeft = IsImage && (IsTitle || IsMessage) ? imageView.Right + Spacing : Insets.left;
            if (IsTitle)
            {
                titleLabel.Top = Insets.top;
                titleLabel.Left = textLeft;
            }

            if (IsMessage)
            {
                messageLabel.Top = IsTitle ? titleLabel.Bottom + SmallSpacing : Insets.top;
                messageLabel.Left = textLeft;
            }

            if (buttons.Count > 0)
            {
                if (buttons.Count == 2)
                {
                    buttons[0].Left = textLeft;
                }

                buttons[buttons.Count - 1].Right = Width - Insets.right;
                // All buttons are aligned to the bottom inset, using the Height computed in
                // AdjustHeight.
                buttons.ForEach(button => button.Bottom = Height - Insets.bottom);
            }
        }
    }
}
