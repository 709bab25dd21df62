/*
 * Builds a fixed-size subscription dialog holding a title, a description, a main button, a
 * restore-purchase button that starts hidden, and terms-of-use and privacy-policy buttons with a
 * small separator between them. Initialize creates the children. SetDialogColors switches them
 * between modal and non-modal colours. LayoutChildren places them either on one bottom row or
 * stacked when that row would not fit, then refreshes the parent desktop dashboard's navigation.
 * Callers supply click behaviour through the action properties, and SetSubscribeButtonText fills
 * the main button's label and requests a new layout.
 */
using Sydenor.UI.Dashboard;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Subscription
{
    public class SubscriptionDialog : BaseDialog
    {
        /// <summary>
        /// GetDialogSize returns these sizes, but the vertical layout branch overwrites Height with
        /// a value computed from the children.
        /// </summary>
        private const int DialogHeight = 256;
        private const int DialogWidth = 430;

        private const int TitleHeight = 56;
        private const int Padding = 20;
        private const int Spacing = 20;

        /// <summary>
        /// Set on each LayoutChildren call to record which branch ran.
        /// </summary>
        public bool IsVerticalLayout { get; private set; }

        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private UIView separatorView;
        public UIButton TermsOfUseButton { get; private set; }
        public UIButton PrivacyPolicyButton { get; private set; }
        public UIButton RestorePurchaseButton { get; private set; }
        public System.Action TermsOfUseAction { get; set; }
        public System.Action PrivacyPolicyAction { get; set; }
        /// <summary>
        /// Stays null when the dialog is not under a DashboardScreenDesktop; layout then skips the
        /// navigation refresh.
        /// </summary>
        private DashboardScreenDesktop dashboardScreenDesktop;

        protected override void Start()
        {
            base.Start();
            dashboardScreenDesktop = GetComponentInParent<DashboardScreenDesktop>();
        }
        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Text = I18n.Other.Get("subscriptionDialogTitle");
            titleLabel.Size = new Vector2(DialogWidth, TitleHeight);

            descriptionLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.White;
            descriptionLabel.Text = I18n.Other.Get("subscriptionDialogDescription");
            descriptionLabel.TrimSize(DialogWidth - Padding * 2);

            separatorView = Create<UIView>(transform, "separatorView");
            separatorView.Size = new Vector2(5, 5);
            separatorView.BackgroundColor = Colors.White;
            separatorView.SetCornerRadius(float.MaxValue);

            // Each click handler below reads its action property when clicked, so actions assigned
            // after Initialize still take effect.
            MainButton = CreateMainButton(transform);
            MainButton.name = "MainButton";
            MainButton.OnClick.AddListener(() => MainButtonClickAction?.Invoke());

            RestorePurchaseButton = ButtonFactory.CreateBlue(transform, I18n.Other.Get("subscriptionDialogRestorePurchaseButton"));
            RestorePurchaseButton.name = "RestorePurchaseButton";
            RestorePurchaseButton.MinWidth = 120;
            RestorePurchaseButton.LeftInset = 15;
            RestorePurchaseButton.RightInset = 15;
            RestorePurchaseButton.SetPreferredWidth();
            // Hidden by default; the vertical layout can only be chosen while this button is
            // active.
            RestorePurchaseButton.Active = false;

            TermsOfUseButton = ButtonFactory.CreateTransparent(transform, I18n.Other.Get("termsOfUseLabel"));
            TermsOfUseButton.name = "TermsOfUseButton";
            TermsOfUseButton.OnClick.AddListener(() => TermsOfUseAction?.Invoke());
            TermsOfUseButton.MinWidth = 60;
            TermsOfUseButton.LeftInset = 6;
            TermsOfUseButton.RightInset = 6;
            TermsOfUseButton.SetPreferredWidth();

            PrivacyPolicyButton = ButtonFactory.CreateTransparent(transform, I18n.Other.Get("privacyPolicyLabel"));
            PrivacyPolicyButton.name = "PrivacyPolicyButton";
            PrivacyPolicyButton.OnClick.AddListener(() => PrivacyPolicyAction?.Invoke());
            PrivacyPolicyButton.MinWidth = 60;
            PrivacyPolicyButton.LeftInset = 6;
            PrivacyPolicyButton.RightInset = 6;
            PrivacyPolicyButton.SetPreferredWidth();

            Modal = true;
        }

        protected override void SetDialogColors()
        {
            base.SetDialogColors();
            // Each child is null-checked because this can run when Initialize has not created that
            // child.
            if (titleLabel != null)
                titleLabel.Color = Modal ? Colors.Black : Colors.White;
            if (descriptionLabel != null)
                descriptionLabel.Color = Modal ? Colors.Black : Colors.White;
            if (separatorView != null)
                separatorView.BackgroundColor = Modal ? Colors.Black : Colors.White;
        
            if (TermsOfUseButton != null)            
                TermsOfUseButton.Label.Color = Modal ? Colors.Black : Colors.White60;
            if (PrivacyPolicyButton != null)
                PrivacyPolicyButton.Label.Color = Modal ? Colors.Black : Colors.White60;
        }

        protected override Vector2 GetDialogSize()
        {    
            return new Vector2(DialogWidth, DialogHeight);
        }

        protected override UIButton CreateMainButton(Transform parent)
        {             
            // Created with empty text; SetSubscribeButtonText supplies the label later.
            return ButtonFactory.CreateGreen(parent, string.Empty, null, ButtonSize.Plain, ButtonStyle.Plain);
        }
        
        public void SetSubscribeButtonText(string text)
        {
            MainButton.Text = text;   
            // The next layout calls MainButton.SetPreferredWidth, so the new text gets a matching
            // width.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float centerX = Width / 2;
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0);
            descriptionLabel.Layout(0.5f, 0, 0.5f, 0, 0, TitleHeight);

            // Stacks vertically only if the restore button is active and the three buttons are
            // wider than 430 - 40 - separator width. Example: 120 + 60 + 60 = 240 against 430 - 40
            // - 5 = 385 keeps one row.
            if (RestorePurchaseButton.Active && (RestorePurchaseButton.Width + TermsOfUseButton.Width + PrivacyPolicyButton.Width) > (DialogWidth - 40) - separatorView.Width)
            {
                IsVerticalLayout = true;
                // Adds 60 to the summed heights of the labels and buttons.
                Height = 60 + titleLabel.Height + descriptionLabel.Height + TermsOfUseButton.Height + PrivacyPolicyButton.Height + RestorePurchaseButton.Height + MainButton.Height;

                // Despite its name, this holds the width of the link row: both buttons plus the
                // 5-unit gap, used to centre the row.
                var totalHeight = TermsOfUseButton.Width + 5 + PrivacyPolicyButton.Width;
                TermsOfUseButton.Left = (Width - totalHeight) / 2;
                TermsOfUseButton.Bottom = Height - Spacing;

                PrivacyPolicyButton.Left = TermsOfUseButton.Right + 5;
                PrivacyPolicyButton.CenterY = TermsOfUseButton.CenterY;

                // Centres the separator in the 5-unit gap between the two link buttons.
                separatorView.CenterX = (TermsOfUseButton.Right + PrivacyPolicyButton.Left) / 2;
                separatorView.CenterY = PrivacyPolicyButton.CenterY;

                RestorePurchaseButton.CenterX = centerX;
                // The restore button sits one Spacing above the link row, and the main button sits
                // one Spacing above it.
                RestorePurchaseButton.Bottom = TermsOfUseButton.Top - Spacing;

                MainButton.SetPreferredWidth();
                MainButton.Bottom = RestorePurchaseButton.Top - Spacing;
                MainButton.CenterX = centerX;
            }
            else
            {
                IsVerticalLayout = false;

                // The restore button's vertical centre becomes the line for the link buttons, even
                // when it is inactive.
                RestorePurchaseButton.Layout(1, 1, 1, 1, 0, 0, Padding, Padding);

                float bottomLineCenterY = RestorePurchaseButton.CenterY;
                // With the restore button hidden, the links are centred. Example: width 430 with
                // 60 + 60 + 5 = 125 gives Left = 152.5.
                TermsOfUseButton.Left = RestorePurchaseButton.Active ? Padding : (Width - (TermsOfUseButton.Width + PrivacyPolicyButton.Width + 5)) / 2;
                TermsOfUseButton.CenterY = bottomLineCenterY;

                PrivacyPolicyButton.Left = TermsOfUseButton.Right + 5;
                PrivacyPolicyButton.CenterY = bottomLineCenterY;

                separatorView.CenterX = (TermsOfUseButton.Right + PrivacyPolicyButton.Left) / 2;
                separatorView.CenterY = PrivacyPolicyButton.CenterY;

                MainButton.SetPreferredWidth();
                // The main button is placed above the restore button's position whether or not
                // that button is active.
                MainButton.Bottom = RestorePurchaseButton.Top - Spacing;
                MainButton.CenterX = centerX;
            }

            if (dashboardScreenDesktop)
            {
                dashboardScreenDesktop.UpdateNavigation();
            }
        }
    }
}
