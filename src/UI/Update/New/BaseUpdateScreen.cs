/*
 * Shared base layout for the update screens. It places a sidebar and a content panel side by side,
 * centered horizontally with 96 px margins above and below. A close button sits on the content
 * panel's top right corner, and the sidebar holds a version label and a "what's new" title.
 * Subclasses create their widgets inside sideBarBackground and contentBackground after
 * base.Initialize, and place them after base.LayoutChildren.
 */
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Update.New.Temp;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Update.New
{
	public class BaseUpdateScreen : TempBaseScreen
	{
		/// <summary>
		/// Together the panels are 1480 px wide; on a 1920 px wide screen, the sidebar Left is
		/// (1920 - 520 - 960) / 2 = 220.
		/// </summary>
		private const int SideBarWidth = 520;
		private const int ContentWidth = 960;

		private const string ContentBackgroundOverlayPath = "Images/Backgrounds/update-content-overlay";

		protected UIButton closeButton;
		protected UIImage sideBarBackground;
		protected UIImage contentBackground;
		protected UILabel versionLabel;
		protected UILabel whatsNewTitle;
		private UIImage contentBackgroundOverlay;

		protected override void Initialize()
		{
			base.Initialize();

			CreateBackgroundImage();
			CloseOnEscape = true;

			sideBarBackground = UIRect.Create<UIImage>(transform);
			sideBarBackground.name = "sideBarBackground";
			sideBarBackground.Color = Colors.Temp.BackgroundInvertedNeutral;

			contentBackground = UIRect.Create<UIImage>(transform);
			contentBackground.name = "contentBackground";
			contentBackground.Color = Colors.Temp.DarkInkBlue;

			contentBackgroundOverlay = UIRect.Create<UIImage>(contentBackground.transform);
			contentBackgroundOverlay.name = "contentBackgroundOverlay";
			// The overlay is a child of the content panel and gets the panel's size in
			// LayoutChildren.
			contentBackgroundOverlay.Sprite = Resources.Load<Sprite>(ContentBackgroundOverlayPath);

			closeButton = TempButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>("Images/Workouts/Icons/icon-close-dialog"));
			closeButton.name = "closeButton";
			// Clicking the close button calls Close, the same path that CloseOnEscape enables for
			// the Escape key.
			closeButton.OnClick.AddListener(Close);
			closeButton.GetAnalytics().Init("AppUpdated_ExitScreen", "AppUpdatedScreen_CloseButton");

			versionLabel = UIRect.Create<UILabel>(sideBarBackground.transform);
			versionLabel.name = "versionLabel";
			versionLabel.SetSmallStyle();

			whatsNewTitle = UIRect.Create<UILabel>(sideBarBackground.transform);
			whatsNewTitle.name = "whatsNewTitle";
			whatsNewTitle.SetSmallHeaderStyle();
			whatsNewTitle.Text = I18n.General.Get("whatsNew").ToUpper();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Both panels are the screen height minus 192; for example, 1080 gives 888 px.
			sideBarBackground.Size = new Vector2(SideBarWidth, Height - 96 * 2);
			sideBarBackground.Top = 96;
			sideBarBackground.Left = (Width - SideBarWidth - ContentWidth) / 2;

			contentBackground.Size = new Vector2(ContentWidth, Height - 96 * 2);
			contentBackground.Top = sideBarBackground.Top;
			contentBackground.Left = sideBarBackground.Right;

			contentBackgroundOverlay.Size = contentBackground.Size;

			// Centering on the corner makes the close button overhang the panel's top and right
			// edges by half its size.
			closeButton.Center = new Vector2(contentBackground.Right, contentBackground.Top);

			versionLabel.TrimSize();
			versionLabel.Top = 40;
			versionLabel.Left = 40;

			whatsNewTitle.TrimSize();
			// The title sits 40 px below the version label and shares its 40 px left inset.
			whatsNewTitle.Top = versionLabel.Bottom + 40;
			whatsNewTitle.Left = versionLabel.Left;
		}
	}
}
