/*
 * Builds the Apple TV About screen with the desktop title view. When the deactivate-account
 * background exists, it adds a bold title label above the deactivate button, and the button shows
 * the absolute URL as its text.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using Sydenor.UI.Factories;
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Menu
{
	public class AboutScreenAppleTv : AboutScreenBase
	{
		private UILabel deleteAccountTitleLabel;

		protected override TitleViewBase CreateTitleView() {
			return UIRect.Create<TitleViewDesktop>(transform);
		}

		protected override void CreateDeactivateAccountLinkLabel() {
			// Without the background, neither the label nor the button text is set, and
			// LayoutChildren checks the same condition before it touches the label.
			if (deactivateAccountBackground == null)
				return;
			deleteAccountTitleLabel = LabelFactory.Create(deactivateAccountBackground.transform, 16, Fonts.WorkSansBold);
			deleteAccountTitleLabel.name = nameof(deleteAccountTitleLabel);
			deleteAccountTitleLabel.Color = Colors.White;
			deleteAccountTitleLabel.Text = I18n.Other.Get("aboutDeactivateAccountTvOSLabel");
			deleteAccountTitleLabel.TrimSize();

			deactivateAccountButton.FontSize = 16f;
			deactivateAccountButton.Text = controller.DeactivateAccountPublicUrl.AbsoluteUri;
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();

			if (deactivateAccountBackground == null)
				return;
			deleteAccountTitleLabel.CenterX = deactivateAccountBackground.Width / 2f;
			// Centers the label, a 5-unit gap and the button vertically as one block. With a
			// height of 100, a label of 20 and a button of 30, the label top is (100-20-30-5)/2 =
			// 22.5 and the button top is 47.5.
			deleteAccountTitleLabel.Top = (deactivateAccountBackground.Height - deleteAccountTitleLabel.Height - deactivateAccountButton.Height - 5f) / 2f;

			deactivateAccountButton.Top = deleteAccountTitleLabel.Bottom + 5f;
		}
	}
}
