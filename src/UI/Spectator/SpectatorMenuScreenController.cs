/*
 * Registers the spectator menu's crash-handler screen name on Awake, and ShowSettings pushes a
 * settings screen with the language option hidden onto the screen stack.
 */
using Sydenor.UI.Menu.Settings;

namespace Sydenor.UI.Spectator
{
    public class SpectatorMenuScreenController : Menu.MenuScreenControllerBase {
        protected override void Awake()
        {
            base.Awake();
            
            SetCrashHandlerScreenName("spectotor_menu");
        }

        public void ShowSettings()
        {
            var settingsScreen = SettingsScreenBase.CreateScreen();
            settingsScreen.HideLanguage();
            ScreensController.Push(settingsScreen);
        }
    }
}
