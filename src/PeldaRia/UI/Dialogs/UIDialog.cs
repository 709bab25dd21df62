using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// A dialog with an optional title, an optional message and a row of action buttons. The
    /// title and the message stack from the top inset, Spacing apart; the buttons sit in a row
    /// at the bottom right. SetPreferredSize fits the dialog to MaxWidth and its content.
    /// </summary>
    public class UIDialog : UIView
    {
        protected UILabel titleLabel;
        protected UILabel messageLabel;
        protected readonly List<DialogAction> actions = new List<DialogAction>();
        protected readonly List<UIButton> buttons = new List<UIButton>();

        public Insets Insets { get; set; } = new Insets(24);

        public float Spacing { get; set; } = 16;

        public float MaxWidth { get; set; } = 400;

        public void SetTitle(string title)
        {
            if (titleLabel == null)
            {
                titleLabel = CreateTitleLabel();
            }

            titleLabel.Text = title;
            NeedsLayoutChildren = true;
        }

        public void SetMessage(string message)
        {
            if (messageLabel == null)
            {
                messageLabel = CreateMessageLabel();
            }

            messageLabel.Text = message;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Adds an action and its button; the button runs the action's handler when clicked.
        /// </summary>
        public virtual void AddAction(DialogAction action)
        {
            actions.Add(action);
            buttons.Add(CreateButton(action));
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Fits the dialog to its content: the labels are trimmed to their text, re-wrapped within
        /// MaxWidth less the insets when wider, the buttons to their labels; then the width and
        /// height follow.
        /// </summary>
        public virtual void SetPreferredSize()
        {
            foreach (var label in new[] { titleLabel, messageLabel })
            {
                if (label == null)
                {
                    continue;
                }

                label.TrimSize();
                if (MaxWidth > 0 && label.Width + Insets.leftRight > MaxWidth)
                {
                    label.TrimSize(MaxWidth - Insets.leftRight);
                }
            }

            foreach (var button in buttons)
            {
                button.SetPreferredWidth();
            }

            AdjustWidth();
            AdjustHeight();
        }

        /// <summary>
        /// Width of the widest of the labels and the button row, plus the side insets, at most
        /// MaxWidth when that is set.
        /// </summary>
        protected virtual void AdjustWidth()
        {
            var width = 0f;
            foreach (var label in new[] { titleLabel, messageLabel })
            {
                if (label != null)
                {
                    width = Mathf.Max(width, label.Width);
                }
            }

            var buttonsWidth = 0f;
            foreach (var button in buttons)
            {
                buttonsWidth += button.Width;
            }

            buttonsWidth += Mathf.Max(0, buttons.Count - 1) * Spacing;
            width = Mathf.Max(width, buttonsWidth) + Insets.leftRight;
            Width = MaxWidth > 0 ? Mathf.Min(width, MaxWidth) : width;
        }

        /// <summary>
        /// Insets, the title, the message and the button row, Spacing apart.
        /// </summary>
        protected virtual void AdjustHeight()
        {
            var height = Insets.topBottom;
            var blocks = 0;
            foreach (var label in new[] { titleLabel, messageLabel })
            {
                if (label != null)
                {
                    height += label.Height;
                    blocks++;
                }
            }

            var buttonsHeight = 0f;
            foreach (var button in buttons)
            {
                buttonsHeight = Mathf.Max(buttonsHeight, button.Height);
            }

            if (buttons.Count > 0)
            {
                height += buttonsHeight;
                blocks++;
            }

            Height = height + Mathf.Max(0, blocks - 1) * Spacing;
        }

        /// <summary>
        /// Creates the title label and keeps it as the dialog's title label.
        /// </summary>
        protected virtual UILabel CreateTitleLabel()
        {
            var label = titleLabel = Create<UILabel>(transform, "titleLabel");
            label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            return label;
        }

        protected virtual UILabel CreateMessageLabel()
        {
            var label = Create<UILabel>(transform, "messageLabel");
            label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            return label;
        }

        protected virtual UIButton CreateButton(DialogAction action)
        {
            var button = Create<UIButton>(transform, action.Title);
            button.Text = action.Title;
            button.Label.TrimSize();
            button.SetPreferredWidth();
            button.OnClick.AddListener(() => action.Handler?.Invoke());
            return button;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var top = Insets.top;
            foreach (var label in new[] { titleLabel, messageLabel })
            {
                if (label == null)
                {
                    continue;
                }

                label.Position = new Vector2(Insets.left, top);
                top = label.Bottom + Spacing;
            }

            var right = Width - Insets.right;
            for (var i = buttons.Count - 1; i >= 0; i--)
            {
                var button = buttons[i];
                button.Right = right;
                button.Bottom = Height - Insets.bottom;
                right = button.Left - Spacing;
            }
        }
    }
}
