/*
 * Turns the training plan card into an unmasked header variant with larger title text and no
 * gradient overlay. Its background image is drawn at its native size and can be positioned, and
 * its height grows with the description text. Each setter flags a relayout, so the changes apply
 * on the next layout pass.
 */
using Sydenor.Backend.TrainingPlan.Model;
using UnityEngine;

namespace Sydenor.UI.Workout.TrainingPlan
{
	public class TrainingPlanBasicInfoView : TrainingPlanCard
	{
		public Vector2 BackgroundPosition
		{
			set
			{
				BackgroundImage.Position = value;

				NeedsLayoutChildren = true;
			}
		}

		protected override int InfoViewsSpacing => 24;

		protected override void Initialize()
		{
			base.Initialize();

			MaskChildren = false;
			OverlayImage.Active = false;

			TitleLabel.FontSize = 80;
			TitleLabel.Height = 80;

			DescriptionLabel.Width = 766;

			ProgressView.Width = 348;
		}

		public override void Set(TrainingPlanItem data)
		{
			base.Set(data);

			DescriptionLabel.TrimHeight();

			NeedsLayoutChildren = true;

			// default both to be visible
			DurationView.Active = true;
			WorkloadView.Active = true;
		}

		public float BaseHeight
		{
			set
			{
				// BaseHeight leaves out the description. For example, a base of 300 with a trimmed
				// description of 120 gives 420. Set it after Set, because Set trims the
				// description and changes its height.
				Height = value + DescriptionLabel.Height;

				NeedsLayoutChildren = true;
			}
		}

		protected override void OnBackgroundImageLoaded()
		{
			base.OnBackgroundImageLoaded();

			// Unlike the base card, the overlay stays hidden once the image loads, and only the
			// image is shown.
			OverlayImage.Active = false;
			BackgroundImage.Active = true;

			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// This runs after the base layout, which stretches the background to the card size, so
			// the native size replaces that size.
			BackgroundImage.Size = BackgroundImage.RawImage.NativeSize;
		}
	}
}
