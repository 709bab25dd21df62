/*
 * Desktop variant: provides the desktop title view and adds directional navigation between the
 * close button and Continue. Navigation is added after the base Initialize, because
 * SetupNavigation reads both buttons and those exist only after it has run.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Login.SignUp
{
    public class WelcomeScreenDesktop : WelcomeScreenBase
    {
        protected UINavigation Navigation;

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            Navigation = this.AddComponent<UINavigation>();
            SetupNavigation();
        }

        protected virtual void SetupNavigation()
        {
            Navigation.Clear();
            
            var closeButton = Navigation.Add(TitleView.CloseButton.ButtonComponent);
            var continueButton = Navigation.Add(ContinueButton.ButtonComponent);
            // With only two targets, pressing up or down from either button moves to the other
            // one, so focus toggles between them, starting on the close button.
            closeButton.Down(continueButton).Up(continueButton);
            continueButton.Down(closeButton).Up(closeButton);
            
            Navigation.Default = closeButton;
            Navigation.UpdateTopology();
        }
    }
}
