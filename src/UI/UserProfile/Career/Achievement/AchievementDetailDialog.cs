/*
 * A 400-wide card dialog showing a badge logo, a title, an optional description and a footer row,
 * filled from either a career achievement or a challenge item. Each Set overload decides which
 * footer items are hidden. SetPreferredSize and LayoutChildren then read those Hidden flags to
 * size and place only the visible parts, so Set must run before sizing and layout. Both the close
 * button and Escape close the dialog through HideDialogAction, which the owner supplies.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Challenge.Models;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Dialogs;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
	public class AchievementDetailDialog : BaseDialog
	{
		private const string CloseImagePath = "Images/Common/close-segmentation";

		private const int CardWidth = 400;

		private const int Inset = 24;

		private const int LogoSize = 262;

		private const int LogoInset = 40;

		private UIProgressBar progressBar;

		private UILabel nameLabel;

		private UILabel descriptionLabel;

		private UILabel endDateLabel;

		private UILabel completedLabel;

		public UIButton CloseButton { get; private set; }

		private UICachedRawImageView logo;

		private CareerPointsView careerPointsView;

		/// <summary>
		/// Both the close button click and OnEscape invoke this action; when it is null, clicking
		/// the close button does nothing.
		/// </summary>
		public Action<UIDialog> HideDialogAction { get; set; }

		protected override void Initialize()
		{
			base.Initialize();
			nameLabel = LabelFactory.Create(this.transform, 32, Fonts.Workouts.Roboto700);
			nameLabel.name = "nameLabel";
			nameLabel.Color = Colors.Workouts.White;
			nameLabel.Alignment = TextAnchor.MiddleCenter;
			descriptionLabel = LabelFactory.Create(this.transform, 18, Fonts.Workouts.Roboto400);
			descriptionLabel.name = "descriptionLabel";
			descriptionLabel.Alignment = TextAnchor.MiddleCenter;
			descriptionLabel.Color = Colors.Workouts.Light;
			completedLabel = LabelFactory.Create(this.transform, 18, Fonts.Workouts.Roboto700);
			completedLabel.name = "completedLabel";
			completedLabel.Color = Colors.Workouts.White40;
			completedLabel.Alignment = TextAnchor.MiddleRight;
			completedLabel.Text = I18n.Other.Get("achievementCompleted");
			completedLabel.Hidden = true;
			completedLabel.TrimSize();
			endDateLabel = LabelFactory.Create(this.transform, 18, Fonts.Workouts.Roboto700);
			endDateLabel.name = "endDateLabel";
			endDateLabel.Color = Colors.Workouts.White;
			endDateLabel.Alignment = TextAnchor.MiddleRight;
			endDateLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			endDateLabel.Hidden = true;
			logo = UIRect.Create<UICachedRawImageView>(this.transform);
			logo.name = "logo";
			logo.Color = BackgroundColor;
			logo.Size = new Vector2(LogoSize, LogoSize);
			logo.Loaded = OnLogoLoaded;
			careerPointsView = UIRect.Create<CareerPointsView>(this.transform);
			careerPointsView.name = "careerPointsView";
			careerPointsView.ShowSign = true;
			careerPointsView.SetStyle(PointsViewBase.StyleType.Medium);
			progressBar = UIRect.Create<UIProgressBar>(this.transform);
			progressBar.Size = new Vector2(85f, 8f);
			progressBar.SetCornerRadius(4f);
			progressBar.FillView.SetCornerRadius(4f);
			progressBar.BackgroundColor = Colors.Workouts.White24;
			progressBar.FillView.BackgroundColor = Colors.Workouts.Jonquil;
			CloseButton = ButtonFactory.CreateIconButton(this.transform, Resources.Load<Sprite>(CloseImagePath));
			CloseButton.name = "CloseButton";
			CloseButton.Size = new Vector2(48f, 48f);
			CloseButton.Image.Size = new Vector2(14f, 14f);
			CloseButton.SetCornerRadius(float.MaxValue);
			// Makes the close button the selected element in Unity's event system as soon as the
			// dialog is built.
			CloseButton.ButtonComponent.Select();
			CloseButton.OnClick.AddListener(delegate
			{
				if (HideDialogAction != null)
				{
					HideDialogAction(this);
				}
			});
		}

		public void Set(CareerAchievementData data)
		{
			logo.Url = data.Badge.Url;
			nameLabel.Text = data.Badge.Title;
			descriptionLabel.Text = data.Description;
			// Hiding an empty description also drops its height from SetPreferredSize and skips
			// its placement in LayoutChildren.
			descriptionLabel.Hidden = string.IsNullOrEmpty(descriptionLabel.Text);
			careerPointsView.Hidden = false;
			careerPointsView.Set(data.CareerPointsReward);
			// A completed achievement shows the completed marker and the unlock date at the right
			// of the footer in place of the progress bar.
			if (data.IsCompleted())
			{
				progressBar.Hidden = true;
				completedLabel.Hidden = false;
				endDateLabel.Hidden = false;
				endDateLabel.Text = CareerHelper.FormatDate(data.UnlockedAt);
			}
			else
			{
				progressBar.Hidden = false;
				// Progress is the sum of the progress values over the sum of the goal targets. For
				// example, targets 10 and 5 with progress 6 and 3 give 9 / 15 = 0.6. A zero total
				// target makes the double division give NaN or infinity rather than throw.
				double totalTarget = data.GoalsDefinitions.Sum((CareerAchievementGoalData g) => g.Value);
				double totalProgress = data.GoalsProgress.Sum((CareerAchievementGoalData p) => p.Value);
				progressBar.Value = (float)(totalProgress / totalTarget);
				completedLabel.Hidden = true;
				endDateLabel.Hidden = true;
			}
			NeedsLayoutChildren = true;
		}

		public void Set(ChallengeItem data)
		{
			logo.Url = data.LogoUrl;
			nameLabel.Text = data.Title;
			descriptionLabel.Text = data.Descshort;
			descriptionLabel.Hidden = string.IsNullOrEmpty(data.Descshort);
			// Challenges worth zero points hide the points view, which also removes the footer
			// band when nothing else in the footer is shown.
			careerPointsView.Hidden = data.CareerPoints == 0;
			careerPointsView.Set(data.CareerPoints);
			// For a challenge, the completed marker, the date and the progress bar all stay
			// hidden, so at most the points appear in the footer.
			completedLabel.Hidden = true;
			endDateLabel.Hidden = true;
			endDateLabel.Text = CareerHelper.FormatDate(data.DateTo);
			progressBar.Hidden = true;
			NeedsLayoutChildren = true;
		}

		public override void SetPreferredSize()
		{
			// Height accumulates in the same top-to-bottom order that LayoutChildren uses. The
			// logo inset, logo and gap give 40 + 262 + 16 = 318 before the name label is added.
			float height = LogoInset + logo.Height + 16f;
			// Text width is 400 - 48 = 352, which leaves the 24-unit Inset on each side.
			nameLabel.TrimSize(CardWidth - 48f);
			height += nameLabel.Height + 32f;
			if (!descriptionLabel.Hidden)
			{
				descriptionLabel.TrimSize(CardWidth - 48f);
				height += descriptionLabel.Height + 32f;
			}
			if (!endDateLabel.Hidden)
			{
				endDateLabel.TrimSize();
			}
			if (!careerPointsView.Hidden)
			{
				careerPointsView.TrimSize();
			}
			// The 56-unit footer band is added once if any footer item is visible. The completed
			// label is not checked because it is only ever shown together with the end date.
			if (!careerPointsView.Hidden || !progressBar.Hidden || !endDateLabel.Hidden)
			{
				height += 56f;
			}
			Size = new Vector2(CardWidth, height);
		}

		public override void OnEscape()
		{
			base.OnEscape();
			if (HideDialogAction != null)
			{
				HideDialogAction(this);
			}
		}

		/// <summary>
		/// Same tint rule as at creation: white once loaded, background colour otherwise.
		/// </summary>
		private void OnLogoLoaded()
		{
			logo.Color = (logo.IsLoaded ? Color.white : BackgroundColor);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			logo.CenterX = base.Width / 2f;
			logo.Top = LogoInset;
			nameLabel.CenterX = logo.CenterX;
			nameLabel.Top = logo.Bottom + 16f;
			// The close button sits 7 units in from the top and right edges.
			int closeButtonInset = 7;
			CloseButton.Top = closeButtonInset;
			CloseButton.Right = base.Width - closeButtonInset;
			if (!descriptionLabel.Hidden)
			{
				descriptionLabel.CenterX = logo.CenterX;
				descriptionLabel.Top = nameLabel.Bottom + 32f;
			}
			// Footer items share one vertical centre 44 units above the bottom, inside the 56-unit
			// band that SetPreferredSize added.
			float footerCenterY = base.Height - 44f;
			if (!endDateLabel.Hidden)
			{
				endDateLabel.Right = base.Width - Inset;
				endDateLabel.CenterY = footerCenterY;
				// The completed marker is placed 5 units to the left of the date, so the marker
				// text reads just before the date.
				completedLabel.Right = endDateLabel.Left - 5f;
				completedLabel.CenterY = footerCenterY;
			}
			if (!careerPointsView.Hidden)
			{
				careerPointsView.CenterY = footerCenterY;
				careerPointsView.Left = Inset;
			}
			if (!progressBar.Hidden)
			{
				progressBar.CenterY = footerCenterY;
				progressBar.Right = base.Width - Inset;
			}
		}
	}
}
