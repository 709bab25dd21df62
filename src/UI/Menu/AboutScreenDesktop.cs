/*
 * Desktop variant of the About screen. It builds its title with the desktop title view and wires
 * directional focus between the close button, two link labels, an optional deactivate-account link
 * and, when updates are supported, one update button.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Menu
{
    public class AboutScreenDesktop : AboutScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        protected override void SetupNavigation()
        {
            // When navigation is disabled, the existing map is left untouched.
            if (!navigation.enabled) return;

            navigation.Clear();

            var closeButton = navigation.Add(title.CloseButton.ButtonComponent);
            var moreInfoButton = navigation.Add(moreInfoLinkLabel.GetComponent<UnityEngine.UI.Button>());
            var thirdPartyButton = navigation.Add(thirdPartyLinkLabel.GetComponent<UnityEngine.UI.Button>());
            var deactivateAccountLinkButton = deactivateAccountButton != null
                ? navigation.Add(deactivateAccountButton.GetComponent<UnityEngine.UI.Button>())
                : null;
            Sydenor.UI.Common.Navigation.Node updateButton = null;
            if (controller.UpdateSupported)
            {
                // Only one of the two update buttons is registered: the check button while it is
                // active, otherwise the update button.
                updateButton = checkForUpdateButton.Active
                    ? navigation.Add(checkForUpdateButton.ButtonComponent)
                    : navigation.Add(this.updateButton.ButtonComponent);
            }

            // A registered update node counts as visible only when its rect is active in the
            // hierarchy; the links below route around a hidden one.
            var updateButtonVisible = updateButton is { Rect: { ActiveInHierarchy: true } };

            // Example: with no deactivate link and a hidden update button, Up from close wraps to
            // the third-party link.
            closeButton.Down(moreInfoButton).Left(moreInfoButton).Up(deactivateAccountLinkButton ?? (updateButtonVisible ? updateButton : thirdPartyButton));
            moreInfoButton.Up(closeButton).Right(closeButton).Down(thirdPartyButton);
            thirdPartyButton.Up(moreInfoButton).Right(closeButton).Down(updateButtonVisible ? updateButton : (deactivateAccountLinkButton ?? closeButton));
            updateButton?.Up(thirdPartyButton).Right(closeButton).Down(deactivateAccountLinkButton ?? closeButton);
            deactivateAccountLinkButton?.Up(updateButtonVisible ? updateButton : thirdPartyButton).Down(closeButton).Right(closeButton);

            // Focus starts on close, and UpdateTopology is called only after every link has been
            // set.
            navigation.Default = closeButton;
            navigation.UpdateTopology();
        }
    }
}
