/*
 * Shows a square badge image with a completion date label beneath it. Set loads the logo from a
 * URL and shows the formatted date. TrimHeight should follow Set, because it reads the label
 * height that Set trims. Layout makes the logo a Width-by-Width square and places the label 16
 * units below it.
 */
using PeldaRia.UI;
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using System;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
	public class AchievementBadgeView : UIView
	{
		public const int ReferenceWidth = 120;

		private const int LabelOffset = 16;

		private UICachedRawImageView logoImage;

		private UILabel dateCompletedLabel;

		protected override void Initialize()
		{
			base.Initialize();
			BackgroundColor = Colors.Workouts.Surface;
			base.Width = ReferenceWidth;
			logoImage = UIRect.Create<UICachedRawImageView>(this.transform);
			logoImage.name = "logoImage";
			// Until the image loads, it is tinted with the view's background colour so the empty
			// square blends in.
			logoImage.Color = BackgroundColor;
			logoImage.Loaded = OnLogoImageLoaded;
			dateCompletedLabel = LabelFactory.Create(this.transform, 16, Fonts.Workouts.Roboto700);
			dateCompletedLabel.name = "dateCompletedLabel";
			dateCompletedLabel.Color = Colors.Workouts.White40;
			dateCompletedLabel.Hidden = true;
		}

		/// <summary>
		/// This is the Loaded callback of the cached image. The tint switches to white only when
		/// IsLoaded is true; otherwise the background tint stays.
		/// </summary>
		private void OnLogoImageLoaded()
		{
			logoImage.Color = (logoImage.IsLoaded ? Color.white : BackgroundColor);
		}

		public void Set(string logoUrl, DateTime dateCompleted)
		{
			logoImage.Url = logoUrl;
			dateCompletedLabel.Text = CareerHelper.FormatDate(dateCompleted);
			dateCompletedLabel.Hidden = false;
			dateCompletedLabel.TrimSize();
			NeedsLayoutChildren = true;
		}

		public void TrimHeight()
		{
			// The height adds the square logo, the gap and the label. For example, Width 120 and a
			// label height of 20 give 120 + 16 + 20 = 156.
			base.Height = base.Width + LabelOffset + dateCompletedLabel.Height;
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			logoImage.Size = new Vector2(base.Width, base.Width);
			logoImage.CenterX = base.Width / 2f;
			dateCompletedLabel.CenterX = logoImage.CenterX;
			dateCompletedLabel.Top = logoImage.Bottom + LabelOffset;
		}
	}
}
