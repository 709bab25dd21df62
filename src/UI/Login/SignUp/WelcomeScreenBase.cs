/*
 * The first sign-up screen: a background, a title view, a small logo, localized title and body
 * text, and a green Continue button. Awake attaches a WelcomeScreenController, which Initialize
 * then uses. The title view's close action logs out, and Continue opens the profile screen.
 * Subclasses provide the title view. LayoutChildren places the logo and title from the top-left,
 * puts the button at the bottom-right, and stretches the body text over the space between them.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public abstract class WelcomeScreenBase : BaseScreen
    {
        private const string SydenorLogoPath = "Images/sydenorLogoSmall";
        
        /// <summary>
        /// Protected so the desktop subclass can add these controls to keyboard navigation.
        /// </summary>
        protected TitleViewBase TitleView;
        protected UIButton ContinueButton;

        private UILabel titleLabel;
        private UILabel contentLabel;
        private UIRawImage sydenorLogo;
        private WelcomeScreenController controller;

        protected abstract TitleViewBase CreateTitleView();

        protected override void Awake()
        {
            base.Awake();
            
            controller = this.AddComponent<WelcomeScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            CreateBackgroundImage();
            TitleView = CreateTitleView();
            TitleView.CloseButtonAction = controller.ShowLogin;

            sydenorLogo = UIRect.Create<UIRawImage>(transform, "sydenorLogo");
            sydenorLogo.Texture = Resources.Load<Texture2D>(SydenorLogoPath);
            sydenorLogo.Size = new Vector2(140, 20);
            
            titleLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.UpperLeft;
            titleLabel.Text = I18n.Other.Get("signupWelcomeScreenTitle");

            contentLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            contentLabel.name = "contentLabel";
            contentLabel.Color = Colors.White;
            contentLabel.Alignment = TextAnchor.UpperLeft;
            contentLabel.Text = I18n.Other.Get("signupWelcomeScreenContent");
            
            ContinueButton = ButtonFactory.CreateGreen(transform, I18n.General.Get("continueButton").ToUpper());
            ContinueButton.name = "ContinueButton";
            ContinueButton.OnClick.AddListener(controller.ShowProfileScreen);
            ContinueButton.SetPreferredWidth();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            const int inset = 72;

            sydenorLogo.Left = inset + 1;
            sydenorLogo.Top = inset;
            
            // The title is fitted to its text, with the width between the two insets as its limit.
            titleLabel.TrimSize(Width - inset * 2);
            titleLabel.Left = inset;
            titleLabel.Top = sydenorLogo.Bottom + 25;
            
            // The button has to be placed before the body text, because the body's height is
            // measured from the button's bottom.
            ContinueButton.Right = Width - inset;
            ContinueButton.Bottom = Height - inset;

            contentLabel.Width = Width - inset * 2;
            contentLabel.Top = titleLabel.Bottom + 25;
            // For example, on a 1080-high screen the button's bottom is at 1008. If the body
            // starts at 200, its height is 1008 - 200 - 50 = 758.
            contentLabel.Height = ContinueButton.Bottom - contentLabel.Top - 50;
            contentLabel.Left = inset;
        }
    }
}
