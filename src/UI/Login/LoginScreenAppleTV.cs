/*
 * Apple TV login screen that reuses the desktop layout, swaps in the Apple TV login box and
 * reports home navigation.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Login
{
    public class LoginScreenAppleTv : LoginScreenDesktop
    {
        public override bool NavigateToHome => true;

        protected override LoginBoxViewBase CreateLoginBox()
        {
            return UIRect.Create<LoginBoxViewAppleTv>(this.transform, "LoginBox");
        }
    }
}
