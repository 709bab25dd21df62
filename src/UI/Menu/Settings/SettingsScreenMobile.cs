/*
 * Mobile settings screen: it creates the mobile title and settings views and places a 768-wide
 * scroll view under the title, offset by the title's height.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Menu.Settings
{
	public class SettingsScreenMobile : SettingsScreenBase
	{
		#region Base

		protected override SettingsViewBase CreateSettingsView()
		{
			return UIRect.Create<SettingsViewMobile>(settingsScrollView.Content.transform);
		}

		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewMobile>(transform);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			settingsScrollView.Width = 768;
			// Height left after the title and a further 50; for example, a 1334-high screen with a
			// 134-high title gives 1150.
			settingsScrollView.Height = Height - titleView.GetHeight() - 50;
			settingsScrollView.Layout(0.5f, 0, 0.5f, 0, 0, titleView.GetHeight());
			settingsScrollView.Content.Width = settingsScrollView.Width;

			StartCoroutine(LayoutInNextFrame());
		}

		#endregion
	}
}
