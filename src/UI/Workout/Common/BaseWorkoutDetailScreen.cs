/*
 * Builds a vertically scrolling detail page under the inherited top bar, with a title, a back
 * button to its left that closes the screen, and a description below. Initialize creates the
 * scroll view and its three children once. LayoutChildren sizes the scroll view to the space under
 * topBar and places each child relative to the title, so topBar must exist whenever layout runs.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Sydenor.UI.Workout.Common
{
	public class BaseWorkoutDetailScreen : BaseWorkoutScreen
	{
		private const int VerticalSpacing = 80;
		private const int ContentLeftPadding = 160;
		private const int BackButtonOffset = 51;

		protected UIScrollView ContentScrollView;
		protected UILabel TitleLabel;
		protected UILabel DescriptionLabel;
		protected UIIconButton BackButton;

		protected override void Initialize()
		{
			base.Initialize();

			ContentScrollView = ScrollViewFactory.Create(transform);
			ContentScrollView.name = "ContentScrollView";
			ContentScrollView.Horizontal = false;
			// Destroys the scroll bar object the factory created. Horizontal scrolling is already
			// off, so the view scrolls vertically with no bar shown.
			Destroy(ContentScrollView.VerticalScrollBar.gameObject);

			// The same 80 passed here is reused in LayoutChildren as the title's top offset.
			TitleLabel = LabelFactory.Create(ContentScrollView.Content.transform, VerticalSpacing, Fonts.Workouts.BarlowCondensed600);
			TitleLabel.name = "TitleLabel";
			TitleLabel.Color = Colors.Workouts.White;
			TitleLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
			TitleLabel.VerticalAlignment = VerticalAlignmentOptions.Middle;
			TitleLabel.OverflowMode = TextOverflowModes.Truncate;
			TitleLabel.EnableWordWrapping = true;

			// The button is parented to the scroll content, so it scrolls together with the title.
			BackButton = ButtonFactory.CreateIconButton(ContentScrollView.Content.transform, Resources.Load<Sprite>(BackButtonPath));
			BackButton.name = "BackButton";
			BackButton.OnClick.AddListener(Close);

			DescriptionLabel = LabelFactory.Create(ContentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
			DescriptionLabel.name = "DescriptionLabel";
			DescriptionLabel.Color = Colors.Workouts.Light;
			DescriptionLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
			DescriptionLabel.VerticalAlignment = VerticalAlignmentOptions.Top;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The view fills the full width and the height left below the top bar, and it is
			// anchored at topBar.Bottom; a height of 1080 with topBar.Bottom at 100 gives a
			// 980-high view.
			ContentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
			ContentScrollView.Content.Width = Width;
			ContentScrollView.Layout(0.5f, 0f, 0.5f, 0f, 0, topBar.Bottom, 0, 0);

			// 320 is twice ContentLeftPadding, so at width 1920 the title gets at most 1600 before
			// it wraps or truncates.
			TitleLabel.TrimSize(Width - 320f); // minus sides padding
			TitleLabel.Position = new Vector2(ContentLeftPadding, VerticalSpacing);

			BackButton.CenterY = TitleLabel.CenterY;
			// The button sits in the left padding, centered on the title, with its right edge 51
			// left of the title; with the title at 160 that edge is at 109.
			BackButton.Right = TitleLabel.Left - BackButtonOffset;

			DescriptionLabel.Left = ContentLeftPadding;
			// The description starts 48 below the title's bottom, so it moves down as the title
			// wraps onto more lines.
			DescriptionLabel.Top = TitleLabel.Bottom + 48;
		}
	}
}
