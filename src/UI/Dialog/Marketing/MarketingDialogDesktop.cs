/*
 * Desktop layout for marketing dialogs: a fixed 499-wide column with the image on top, then the
 * title, the message and a row of buttons, capped at 615 high. AdjustHeight first sums the text
 * and button heights, then fits the image into the room that is left or hides it. LayoutChildren
 * stacks the elements using the same spacing rules. SetNavigation rebuilds the keyboard and
 * gamepad graph around the close button and up to two action buttons.
 */
using System;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing
{
    public class MarketingDialogDesktop : MarketingDialogBase
    {
        private const float DefaultMaxWidth = 499;
        private const float DefaultMaxHeight = 615;

        protected override void Initialize()
        {
            base.Initialize();
            MaxWidth = DefaultMaxWidth;
        }

        protected override void AdjustHeight()
        {
            Width = DefaultMaxWidth;

            // An absent title, message or image is collapsed to zero height, so it adds nothing to
            // the sum or to the layout.
            if (!IsTitle)
                titleLabel.Height = 0;

            if (!IsMessage)
                messageLabel.Height = 0;

            if (!IsImage)
                imageView.Height = 0;

            // Example with 32 insets and spacing, title 40, message 60 and button 48: 64 + 40 + 20
            // + 60 + 32 + 48 = 264 before the image.
            Height = Insets.topBottom
                     + titleLabel.Height
                     + (IsTitle && IsMessage ? SmallSpacing : 0)
                     + messageLabel.Height
                     + (IsTitle || IsMessage ? Spacing : 0)
                     + (buttons.Count > 0 ? buttons.Max(button => button.Height) : 0);

            if (imageView.Hidden)
                return;


            // With 264 used, 615 − 264 − 32 = 319 remains, so the image is kept. When 100 or less
            // would remain, the image is hidden, which also turns IsImage off for LayoutChildren.
            if (DefaultMaxHeight - Height - Spacing <= 100)
            {
                imageView.Hidden = true;
                return;
            }

            var imageWidth = Width - Insets.leftRight;
            // The image is fitted to the inner width at a 4:3 aspect. With 499 − 64 = 435 wide,
            // the height limit is about 326, or less when less space remains within the 615 cap.
            imageView.TrimSize(imageWidth, Math.Min(imageWidth * 3 / 4, DefaultMaxHeight - Height - Spacing), true);
            // The fitted image height is added, plus one spacing between the image and the title.
            Height += imageView.Height + Spacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            imageView.CenterX = Width / 2;
            if (IsImage)
            {
                imageView.Top = Insets.top;
                titleLabel.Top = imageView.Bottom + Spacing;
            }
            else
            {
                titleLabel.Top = Insets.top;
            }

            titleLabel.Left = Insets.left;
            messageLabel.Left = Insets.left;
            // The gap between title and message applies only when the title has height.
            messageLabel.Top = titleLabel.Bottom + (titleLabel.Height > 0 ? SmallSpacing : 0);

            if (buttons.Count <= 0)
                return;

            // With two buttons the first is aligned to the left inset. The last button is always
            // aligned to the right inset, so a single button sits at the right.
            if (buttons.Count == 2)
            {
                buttons[0].Left = Insets.left;
            }

            buttons[buttons.Count - 1].Right = Width - Insets.right;

            // All buttons share one row below the message, with a spacing gap only when the
            // message has height.
            buttons.ForEach(button => button.Top = messageLabel.Bottom + (messageLabel.Height > 0 ? Spacing : 0));
        }

        public override void SetNavigation(UINavigation navigation)
        {
            // The previous nodes are cleared first, so calling this again after SetData does not
            // leave stale buttons in the graph.
            navigation.Deselect();
            navigation.Clear();

            var closeButtonNode = navigation.Add(closeButton.ButtonComponent);
            // With two buttons, buttons[1] becomes the secondary node and buttons[0] the primary
            // node. With one button, that button is the secondary node.
            var secondaryButtonNode = buttons.Count > 0
                ? navigation.Add(buttons[buttons.Count > 1 ? 1 : 0].ButtonComponent)
                : null;
            var primaryButtonNode = buttons.Count > 1 ? navigation.Add(buttons[0].ButtonComponent) : null;

            // Focus starts on the close button.
            navigation.Default = closeButtonNode;

            closeButtonNode.Down(secondaryButtonNode);

            if (secondaryButtonNode != null)
            {
                // Up and down link close and secondary both ways, so either direction toggles
                // between them.
                closeButtonNode.Up(secondaryButtonNode);
                secondaryButtonNode
                    .Down(closeButtonNode)
                    .Up(closeButtonNode);
            }

            if (primaryButtonNode != null)
            {
                // Left from close reaches the primary button, and left and right move between
                // primary and secondary.
                closeButtonNode.Left(primaryButtonNode);
                primaryButtonNode
                    .Down(closeButtonNode)
                    .Up(closeButtonNode)
                    .Right(secondaryButtonNode);
                secondaryButtonNode?
                    .Left(primaryButtonNode);
            }

            navigation.UpdateTopology();
        }
    }
}
