/*
 * Controller attached by the settings screen. Awake finds that screen on the same object; language
 * dialog requests are then forwarded to it, and the controller holds the Workout flag.
 */
using Sydenor.UI.Common.Screens;


namespace Sydenor.UI.Menu.Settings
{
	public class SettingsScreenController : AppScreenController
	{
		private SettingsScreenBase screen;

		public bool Workout { get; set; }


		#region Base

		protected override void Awake()
		{
			base.Awake();

			screen = GetComponent<SettingsScreenBase>();
			SetCrashHandlerScreenName("settings");
		}

		#endregion

		public LanguageChangeTwoButtonDialog ShowLanguageDialog()
		{
			return screen.ShowLanguageDialog();
		}
	}
}
