/*
 * Renders a rounded white marketing dialog from an IMarketingDialogViewModel. SetData clears old
 * actions, turns each non-null button model into an action, sets the texts and icon, and wires
 * close-button analytics. AdjustHeight sizes the dialog to its content and drops the icon when
 * space runs out, and LayoutChildren stacks the parts with the same spacing rules. Clicks call the
 * CloseButton, PrimaryButton and SecondaryButton callbacks with the dialog itself, and Escape goes
 * through the close button. SetNavigation links the buttons for directional navigation and expects
 * the primary button to be the last one added.
 */
using System;
using System.Linq;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Events;
using UnityEngine;

namespace Sydenor.UI.Dialog.Marketing
{
    public class IconMarketingDialog : UIDialog, IEscapeHandler
    {
        private static readonly Insets DefaultInsets = new Insets(32f);

        private const string CloseButtonIconPath = "Images/Common/close-segmentation";
        private const string CloseButtonShadowPath = "Images/Common/buttonShadow";
        private const string LinkIconPath = "Images/Workouts/Icons/icon-launch";
        private const string SuccessIconPath = "Images/Workouts/Icons/icon-info";
        private const string ErrorIconPath = "Images/Workouts/Icons/icon-error";
        private const float DefaultSpacing = 32f;
        private const float DefaultMaxWidth = 640f;
        private const float DefaultMaxHeight = 615f;
        private const float SmallSpacing = 8f;

        protected UIImage buttonShadowImage;
        protected UIButton closeButton;
        protected UIImage icon;

        /// <summary>
        /// These callbacks are read at click time, so they can be assigned or replaced after
        /// Initialize or SetData.
        /// </summary>
        public Action<IconMarketingDialog> CloseButton { get; set; }
        public Action<IconMarketingDialog> PrimaryButton { get; set; }
        public Action<IconMarketingDialog> SecondaryButton { get; set; }
        public IMarketingDialogViewModel ViewModel { get; private set; }
        /// <summary>
        /// Only SetIcon reads this, during SetData, so it must be set before SetData to choose the
        /// success or error icon.
        /// </summary>
        public bool Success { get; set; }
        public bool BlockEscape => true;

        protected override void Initialize()
        {
            base.Initialize();

            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            MaxWidth = DefaultMaxWidth;
            BackgroundColor = Colors.White;
            SetCornerRadius(16f);

            // The shadow is drawn at 30% opacity and is centered on the close button in
            // LayoutChildren.
            buttonShadowImage = UIRect.Create<UIImage>(transform, nameof(buttonShadowImage));
            buttonShadowImage.Size = new Vector2(65f, 65f);
            buttonShadowImage.Sprite = Resources.Load<Sprite>(CloseButtonShadowPath);
            buttonShadowImage.Color = new Color(1f, 1f, 1f, 0.3f);

            icon = UIRect.Create<UIImage>(transform, nameof(icon));
            icon.Size = new Vector2(40, 40);

            closeButton = UIRect.Create<UIButton>(transform, nameof(closeButton));
            closeButton.BackgroundColor = Colors.White;
            closeButton.Size = Vector2.one * 40f;
            // A radius of half the 40-unit width (20) makes the close button a circle.
            closeButton.SetCornerRadius(closeButton.Width * 0.5f);
            closeButton.Icon = Resources.Load<Sprite>(CloseButtonIconPath);
            closeButton.OnClick.AddListener(() => CloseButton?.Invoke(this));
            closeButton.Image.Color = Colors.Black;
            closeButton.Image.Size = new Vector2(14f, 14f);
            closeButton.AddComponent<MouseOverPointer>();
        }

        public virtual void SetData(IMarketingDialogViewModel model)
        {
            // A null model is ignored, and the dialog keeps its previous content.
            if (model == null)
            {
                return;
            }

            // Clearing first stops repeated SetData calls from piling up buttons from earlier
            // models.
            ClearActions();

            ViewModel = model;
            // Secondary is added before primary, so with two buttons the primary lands at index 1.
            // LayoutChildren and SetNavigation depend on this order.
            SetSecondaryButton(ViewModel.SecondaryButton);
            SetPrimaryButton(ViewModel.PrimaryButton);
            SetTitle(ViewModel.Title);
            SetMessage(ViewModel.Message);
            SetIcon();
            SetCloseButtonAnalytics(ViewModel.CloseButtonAnalyticsId);
            SetPreferredSize();
        }

        private void SetIcon()
        {
            icon.Sprite = Success ? Resources.Load<Sprite>(SuccessIconPath) : Resources.Load<Sprite>(ErrorIconPath);
            icon.Color =  Success ? new Color(0.51f, 0.72f, 0.24f, 1f) : new Color(0.89f, 0.36f, 0.18f, 1f);
        }

        private void SetSecondaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null) 
            {
                return;
            }
            AddAction(CreateDialogActionForButton(marketingButtonModel, () => SecondaryButton?.Invoke(this)));
        }

        private void SetPrimaryButton(MarketingButtonViewModel marketingButtonModel)
        {
            if (marketingButtonModel == null)  
            {
                return;
            }
            AddAction(CreateDialogActionForButton(marketingButtonModel, () => PrimaryButton?.Invoke(this)));
        }
        
        private void SetCloseButtonAnalytics(AnalyticsComponentButtonId analyticsId)
        {
            if (analyticsId == null)
            {
                return;
            }
            closeButton.GetAnalytics().Init(analyticsId);
        }
        
        private void ClearActions()
        {
            actions.Clear();
            buttons.Clear();
        }

        // Dialog methods
        protected override UILabel CreateTitleLabel()
        {
            var label = base.CreateTitleLabel();
            label.Font = Fonts.WorkSansBold;
            label.Color = Colors.Black;
            label.FontSize = 32f;
            label.Alignment = TextAnchor.MiddleLeft;

            return label;
        }
        
        protected override UILabel CreateMessageLabel()
        {
            var label = base.CreateMessageLabel();
            label.Font = Fonts.Workouts.Roboto400;
            label.Color = Colors.Workouts.Black72;
            label.FontSize = 16f;
            label.Alignment = TextAnchor.MiddleLeft;
            label.TextComponent.lineSpacing = 1.5f;

            return label;
        }

        protected override UIButton CreateButton(DialogAction action)
        {
            var button = base.CreateButton(action);
            SetButtonStyle(button, action.Style);
            // Only actions built with an analytics id get their button's analytics initialized.
            if (action is DialogActionWithAnalytics analyticsAction)
            {
                button.GetAnalytics().Init(analyticsAction.AnalyticsButtonId);
            }
            return button;
        }

        protected override void AdjustHeight()
        {
            // Width is pinned to 640, and an empty title, an empty message or a hidden icon
            // collapses to zero height so it adds no spacing.
            Width = DefaultMaxWidth;

            if (string.IsNullOrEmpty(titleLabel.Text))
            {
                titleLabel.Height = 0f;
            }

            if (string.IsNullOrEmpty(messageLabel.Text))
            {
                messageLabel.Height = 0f;
            }

            if (icon.Hidden)
            {
                icon.Height = 0f;
            }

            // Follows the vertical order of LayoutChildren. The title is followed by SmallSpacing
            // (8) and the message by Spacing, each only when it has height, and the tallest button
            // sets the row height. Example with insets of 32, title 40, message 60 and a 44-high
            // button: 32 + 40 + 8 + 60 + 32 + 44 + 32 = 248.
            Height = Insets.top 
               + titleLabel.Height + (titleLabel.Height > 0f ? SmallSpacing : 0f) 
               + messageLabel.Height + (messageLabel.Height > 0f ? Spacing : 0f)
               + (buttons.Count > 0 ? buttons.Max(button => button.Height) : 0f)
               + Insets.bottom;

            if (icon.Hidden)
            {
                return;
            }

            // The icon is kept only while the height plus one Spacing stays below 615. Continuing
            // the example, 615 - 248 - 32 = 335, so the icon adds 40 + 32 for a total of 320. Once
            // hidden here, this method never shows it again.
            if (DefaultMaxHeight - Height - Spacing <= 0f)
            {
                icon.Hidden = true;
                return;
            }
            
            Height += icon.Height + Spacing;
        }

        protected override void LayoutChildren()
        {
            // When shown, the icon takes the top-left corner, and the title moves down by the icon
            // height plus Spacing, matching the height added in AdjustHeight.
            if (!icon.Hidden)
            {
                icon.Top = Insets.top;
                icon.Left = Insets.left;
                titleLabel.Top = icon.Bottom + Spacing;
            }
            else
            {
                titleLabel.Top = Insets.top;
            }

            titleLabel.Left = Insets.left;
            messageLabel.Left = Insets.left;
            messageLabel.Top = titleLabel.Bottom + (titleLabel.Height > 0f ? SmallSpacing : 0f);
            
            if (buttons.Count > 0)
            {
                // With two buttons they are split to the left and right edges. A single button is
                // right-aligned.
                if (buttons.Count == 2)
                {
                    buttons[0].Left = Insets.left;
                }
                buttons[buttons.Count - 1].Right = Width - Insets.right;
                // All buttons share one row below the message, with Spacing only when the message
                // has height.
                buttons.ForEach(button => button.Top = messageLabel.Bottom + (messageLabel.Height > 0f ? Spacing : 0f));
            }

            // Centers the close button and its shadow on the top-right corner, so they straddle
            // the dialog edge.
            closeButton.Center = buttonShadowImage.Center = new Vector2(Width, 0f);
        }

        private static DialogAction CreateDialogActionForButton(MarketingButtonViewModel buttonViewModel, Action action)
        {
            // Falls back to a plain DialogAction because DialogActionWithAnalytics rejects a null
            // id.
            if (buttonViewModel.AnalyticsId == null)
            {
                return new DialogAction(
                    title: buttonViewModel.Title,
                    style: buttonViewModel.ActionStyle,
                    action: action
                );
            }
            
            return new DialogActionWithAnalytics(
                title: buttonViewModel.Title,
                style: buttonViewModel.ActionStyle,
                analyticsButtonId: buttonViewModel.AnalyticsId,
                action: action
            );
        }
        
        private static void SetButtonStyle(UIButton button, DialogActionStyle actionStyle)
        {
            ButtonFactory.Workouts.SetStyle(button, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);
            // Destructive actions become a borderless link-style button with a trailing launch
            // icon and no side insets. Other styles get a filled Jonquil background.
            if (actionStyle == DialogActionStyle.Destructive)
            {
                button.Label.Color = Colors.Workouts.Black;
                button.BackgroundColor = Colors.Clear;
                button.LeftInset = button.RightInset = 0f;
                button.Icon = Resources.Load<Sprite>(LinkIconPath);
                button.IconPosition = IconPosition.Right;
                button.Image.Size = new Vector2(18f, 18f);
                button.Image.Color = Colors.Black;
                button.Space = 3f;
            }
            else
            {
                button.Label.Color = Colors.Workouts.Black;
                button.BackgroundColor = Colors.Workouts.Jonquil;
            }

            // Runs after the icon, insets and spacing are set, so the preferred width accounts for
            // them.
            button.SetPreferredWidth();
        }
        
        /// <summary>
        /// Rebuilds the navigation graph from scratch and makes the close button the default
        /// selection. With two buttons the primary is buttons[1] and the secondary is buttons[0].
        /// With one button, that button is the primary.
        /// </summary>
        public void SetNavigation(UINavigation navigation)
        {
            navigation.Deselect();
            navigation.Clear();

            Node closeButtonNode = navigation.Add(closeButton.ButtonComponent);
            Node primaryButtonNode = buttons.Count > 0 ? navigation.Add(buttons[buttons.Count > 1 ? 1 : 0].ButtonComponent) : null;
            Node secondaryButtonNode = buttons.Count > 1 ? navigation.Add(buttons[0].ButtonComponent) : null;
            
            navigation.Default = closeButtonNode;
            // Up and Down from the close button both reach the primary and back, so vertical moves
            // toggle between them. Left from close reaches the secondary, and the secondary and
            // primary link to each other left and right.
            closeButtonNode.Down(primaryButtonNode);

            if (primaryButtonNode != null)
            {
                closeButtonNode.Up(primaryButtonNode);
                primaryButtonNode.Down(closeButtonNode).Up(closeButtonNode);
            }

            if (secondaryButtonNode != null)
            {
                closeButtonNode.Left(secondaryButtonNode);
                secondaryButtonNode.Down(closeButtonNode).Up(closeButtonNode).Right(primaryButtonNode);

                if (primaryButtonNode != null)
                {
                    primaryButtonNode.Left(secondaryButtonNode);
                }
            }

            // Applied after all links are set.
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Fires the close button's click listeners, so Escape runs the same CloseButton callback
        /// as a click.
        /// </summary>
        void IEscapeHandler.OnEscape()
        {
            closeButton.OnClick.Invoke();
        }
    }
}
