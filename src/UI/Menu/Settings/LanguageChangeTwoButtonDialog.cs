/*
 * Modal two-button dialog asking to confirm a language change, with a green OK button and an
 * orange No button. SetLanguage stores the language and rebuilds the title label from it, so the
 * prompt names the chosen language. Until SetLanguage is called, the title is formatted with a
 * null language.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
	public class LanguageChangeTwoButtonDialog : TwoButtonDialog
	{
		private string newLanguage;

		protected override void Initialize()
		{
			base.Initialize();

			Modal = true;
		}

		protected override UIButton CreateMainButton(Transform parent)
		{
			return ButtonFactory.CreateGreen(parent,
				I18n.General.Get("okButton") );
		}

		protected override UIButton CreateRightButton(Transform parent)
		{
			return ButtonFactory.CreateOrange(parent,
				I18n.General.Get("noButton"));
		}

		protected override string GetDialogTitle()
		{
			return I18n.General.Get("changeLanguagePrompt", newLanguage);
		}

		public void SetLanguage(string language)
		{
			newLanguage = language;
			dialogTitleLabel.Text = GetDialogTitle();
		}
	}
}
