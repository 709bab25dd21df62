/*
 * Handles the welcome screen's two actions. ShowProfileScreen closes the welcome screen, then
 * creates and pushes the profile-editing screen, using the desktop variant without navigation on
 * Android. Any exception from creating or pushing it is logged and followed by a logout. ShowLogin
 * logs out through the parent UIController.
 */
using System;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using PeldaRia.UI;

namespace Sydenor.UI.Login.SignUp
{
    public class WelcomeScreenController : AppScreenController
    {
        private WelcomeScreenBase screen;
        
        protected override void Awake()
        {
            base.Awake();
            
            screen = GetScreen<WelcomeScreenBase>();
        }
        
        public void ShowProfileScreen()
        {
            // The screen closes before the try block, so if creating the profile screen fails the
            // user is logged out rather than returned to this screen.
            screen.Close();

            try
            {
                var profile = BuildConfig.IsAndroid
                    ? UIScreen.CreateScreen<
                        EditUserProfileScreenBase,
                        EditUserProfileScreenDesktopNoNavigation,
                        EditUserProfileScreenMobile,
                        EditUserProfileScreenAppleTV
                    >()
                    : UIScreen.CreateScreen<
                        EditUserProfileScreenBase,
                        EditUserProfileScreenDesktop,
                        EditUserProfileScreenMobile,
                        EditUserProfileScreenAppleTV
                    >();
                ScreensController.Push(profile);
            }
            catch (Exception e)
            {
                log.Warn(e, "No logged user available on Welcome screen");
                GetComponentInParent<UIController>().Logout();
            }
        }

        public void ShowLogin()
        {
            GetComponentInParent<UIController>().Logout();
        }
    }
}
