/*
 * Shows a subscription offer with a title, a message, a green purchase button, a divider, Terms
 * and Privacy link buttons, and a round close button on the top-right corner. When the first
 * in-app plan has a price, the purchase label includes it. Each button only invokes a public
 * Action with the dialog, so the caller decides what purchasing, the links and closing do.
 * AdjustHeight and AdjustWidth size the dialog from its children's measured sizes, and
 * LayoutChildren stacks the children top to bottom with one shared spacing. UpdateNavigation
 * rewires a supplied navigation graph for the four buttons.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Subscription
{
    public class SubscriptionDialogNew : UIDialog
    {
        const string CloseButtonIconPath = "Images/Common/close-segmentation";
        const string CloseButtonShadowPath = "Images/Common/buttonShadow";
        const int DefaultSpacing = 32;
        const float DefaultMaxWidth = 430;
        const int DefaultBorderWidth = 1;
        static readonly Insets DefaultInsets = new Insets(32, 36, 32, 16);

        Backend.User.Subscription.IUserSubscriptionManager userSubscriptionManager;

        UIButton purchaseButton;
        UIButton termsButton;
        UIButton privacyButton;
        UIButton closeButton;
        UIImage buttonShadowImage;
        UIView delimiterLineView;

        public Action<SubscriptionDialogNew> PurchaseAction { get; set; }
        public Action<SubscriptionDialogNew> TermsOfUseAction { get; set; }
        public Action<SubscriptionDialogNew> PrivacyPolicyAction { get; set; }
        public Action<SubscriptionDialogNew> CloseAction { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // The manager is resolved in Awake so it is ready when Initialize reads the
            // subscription plans.
            userSubscriptionManager = IoC.Get<Backend.User.Subscription.IUserSubscriptionManager>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            MaxWidth = DefaultMaxWidth;
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16);
            BorderColor = Colors.Workouts.White16;
            BorderWidth = DefaultBorderWidth;

            SetTitle(I18n.Other.Get("subscriptionDialogTitle").ToUpper());
            SetMessage(I18n.Other.Get("subscriptionDialogDescription"));

            // Only the first plan is consulted. With no plans, or an empty price, the label falls
            // back to the generic subscribe text.
            var priceString = userSubscriptionManager.InAppSubscriptionPlans.FirstOrDefault()?.PriceString;

            var action = new DialogAction(!string.IsNullOrEmpty(priceString)
                ? I18n.Dashboard.Get("subscribeForPriceDialogText", priceString)
                : I18n.Dashboard.Get("subscribeDialogText"), DialogActionStyle.Default, () => { PurchaseAction?.Invoke(this); });

            AddAction(action);

            // Each AddAction is followed by buttons.Last(), which relies on the new button being
            // appended. Reordering the AddAction calls would swap which field holds which button.
            purchaseButton = buttons.Last();
            ButtonFactory.Workouts.SetStyle(purchaseButton, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);

            purchaseButton.BackgroundColor = Colors.Workouts.Malachite;
            purchaseButton.Label.Color = Colors.Workouts.Black;
            purchaseButton.Image.Color = Colors.Workouts.Black;

            var termsAction = new DialogAction(I18n.Other.Get("termsOfUseLabel"), DialogActionStyle.Default, () => { TermsOfUseAction?.Invoke(this); });

            AddAction(termsAction);

            termsButton = buttons.Last();
            ButtonFactory.Workouts.SetStyle(termsButton, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);

            termsButton.Label.Color = Colors.Workouts.White;
            termsButton.BackgroundColor = Colors.Clear;

            termsButton.LeftInset = 0;
            termsButton.RightInset = 0;
            // Zero side insets and a 20-unit height make Terms look like a text link. This also
            // lets LayoutChildren shrink its width to exactly its label.
            termsButton.Height = 20;

            termsButton.Label.Alignment = TextAnchor.MiddleLeft;

            var privacyAction = new DialogAction(I18n.Other.Get("privacyPolicyLabel"), DialogActionStyle.Default, () => { PrivacyPolicyAction?.Invoke(this); });
            AddAction(privacyAction);

            privacyButton = buttons.Last();
            ButtonFactory.Workouts.SetStyle(privacyButton, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);

            privacyButton.Label.Color = Colors.Workouts.White;
            privacyButton.BackgroundColor = Colors.Clear;

            privacyButton.LeftInset = 0;
            privacyButton.RightInset = 0;
            privacyButton.Height = 20;

            privacyButton.Label.Alignment = TextAnchor.MiddleLeft;

            // The shadow is created before the close button, so as an earlier sibling it is drawn
            // underneath.
            buttonShadowImage = UIRect.Create<UIImage>(transform, "buttonShadowImage");
            buttonShadowImage.Size = new Vector2(65, 65);
            buttonShadowImage.Sprite = Resources.Load<Sprite>(CloseButtonShadowPath);
            buttonShadowImage.Color = new Color(1, 1, 1, 0.3f);

            closeButton = UIRect.Create<UIButton>(transform, "closeButton");
            closeButton.BackgroundColor = Colors.Workouts.Surface;
            closeButton.Size = Vector2.one * 40;
            // A radius of half the 40-unit width turns the button into a circle.
            closeButton.SetCornerRadius(closeButton.Width * 0.5f);
            closeButton.Icon = Resources.Load<Sprite>(CloseButtonIconPath);
            closeButton.OnClick.AddListener(() => { CloseAction?.Invoke(this); });

            closeButton.Image.Color = Colors.Workouts.White;
            closeButton.Image.Size = new Vector2(14, 14);
            closeButton.AddComponent<MouseOverPointer>();

            delimiterLineView = UIRect.Create<UIView>(transform, "delimiterLineView");
            delimiterLineView.BackgroundColor = Colors.Workouts.White;
            delimiterLineView.Height = 1;

            SetPreferredSize();
        }

        protected override UILabel CreateTitleLabel()
        {
            var label = base.CreateTitleLabel();
            LabelFactory.Workouts.SetDialogTitleStyle(label);

            return label;
        }

        protected override UILabel CreateMessageLabel()
        {
            var label = base.CreateMessageLabel();
            LabelFactory.Workouts.SetDialogMessageStyle(label);

            return label;
        }

        protected override void AdjustHeight()
        {
            // Privacy shares a row with Terms, so only termsButton.Height is counted. With Spacing
            // 32, the four full gaps add 128 and Spacing / 2 adds 16, giving 144 on top of the
            // insets, the child heights and the 1-unit divider.
            Height = Insets.top +
                     titleLabel.Height +
                     Spacing +
                     messageLabel.Height +
                     Spacing +
                     purchaseButton.Height +
                     Spacing +
                     delimiterLineView.Height +
                     Spacing / 2 +
                     termsButton.Height +
                     Insets.bottom;
        }

        protected override void AdjustWidth()
        {
            var titleWidth = titleLabel.Width + Insets.leftRight;
            var messageWidth = messageLabel.Width + Insets.leftRight;
            var purchaseButtonWidth = Insets.leftRight + purchaseButton.Width;
            // Terms and Privacy sit side by side, so their widths add, while each other child
            // stands alone. The dialog takes the widest of the four results.
            var privacyTermsWidth = Insets.leftRight + termsButton.Width + privacyButton.Width;

            Width = Mathf.Max(purchaseButtonWidth, privacyTermsWidth, titleWidth, messageWidth);
        }

        protected override void LayoutChildren()
        {
            if (titleLabel != null)
            {
                titleLabel.Position = new Vector2(Insets.left, Insets.top);
                titleLabel.Width = Width - Insets.leftRight;
            }

            if (messageLabel != null)
            {
                messageLabel.Left = Insets.left;
                // Without a title, the message starts at the top inset instead of below the title.
                messageLabel.Top = titleLabel == null ? Insets.top : titleLabel.Bottom + Spacing;
            }

            purchaseButton.Top = messageLabel.Bottom + Spacing;
            // The purchase button is aligned to the inner right edge rather than the left.
            purchaseButton.Right = Width - Insets.right;

            // The divider spans the full dialog width and ignores the side insets.
            delimiterLineView.Width = Width;
            delimiterLineView.Top = purchaseButton.Bottom + Spacing;

            // Both link buttons shrink to their labels so they fit on one row, with Privacy
            // starting Spacing units after Terms ends.
            termsButton.Width = termsButton.Label.Width;
            privacyButton.Width = privacyButton.Label.Width;

            privacyButton.Top = delimiterLineView.Bottom + Spacing / 2;
            termsButton.Top = privacyButton.Top;

            termsButton.Left = Insets.left;
            privacyButton.Left = termsButton.Right + Spacing;

            // Top is measured from y 0, so (Width, 0) is the top-right corner. The close button
            // and its shadow are centred there and hang half outside the dialog.
            closeButton.Center = buttonShadowImage.Center = new Vector2(Width, 0);
        }

        public void UpdateNavigation(UINavigation navigation)
        {
            // The graph is deselected and cleared first so nodes from an earlier wiring do not
            // linger.
            navigation.Deselect();
            navigation.Clear();

            var closeNode = navigation.Add(closeButton.ButtonComponent, null);
            var purchaseButtonNode = navigation.Add(purchaseButton.ButtonComponent, null);
            var termsNode = navigation.Add(termsButton.ButtonComponent, null);
            var privacyNode = navigation.Add(privacyButton.ButtonComponent, null);

            closeNode.Down(purchaseButtonNode);
            // Down from Purchase goes to Privacy, and Terms is reached by moving Left from
            // Privacy. Close has only a Down link.
            purchaseButtonNode.Up(closeNode).Down(privacyNode);
            termsNode.Up(purchaseButtonNode).Right(privacyNode);
            privacyNode.Up(purchaseButtonNode).Left(termsNode);

            navigation.Default = closeNode;
            // The topology is updated only after every link is set, so it sees the finished graph.
            navigation.UpdateTopology();
        }
    }
}
