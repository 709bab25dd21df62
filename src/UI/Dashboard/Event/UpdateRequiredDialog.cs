/*
 * Two-button dialog asking the user to update, sized 368 by 142.5 with a 70-unit title area. Its
 * green and orange buttons carry the localized "updateButton" and "laterButton" labels.
 */
using Sydenor.UI.Dashboard;
using Sydenor.UI.Dialog;
using PeldaRia.UI;
using UnityEngine;
using Button = PeldaRia.UI.UIButton;

namespace Sydenor.UI.Dashboard.Event
{
	public class UpdateRequiredDialog : TwoButtonDialog
	{
		/// <summary>
		/// Title area height, used with the full 368-unit dialog width.
		/// </summary>
		private const float TitleHeight = 70;

		protected override Vector2 GetDialogSize()
		{
			return new Vector2(368f, 142.5f);
		}

		protected override Vector2 GetDialogTitleSize()
		{
			return new Vector2(368f, TitleHeight);
		}

		protected override Button CreateMainButton(Transform parent)
		{
			return Sydenor.UI.Factories.ButtonFactory.CreateGreen(parent, I18n.General.Get("updateButton"));
		}

		protected override Button CreateRightButton(Transform parent)
		{
			return Sydenor.UI.Factories.ButtonFactory.CreateOrange(parent, I18n.General.Get("laterButton"));
		}

		protected override string GetDialogTitle()
		{
			return I18n.General.Get("updateRequiredDialogTitle");
		}
	}
}
