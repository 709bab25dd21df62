/*
 * Page header with a back button, a large uppercase localized title level with it, and a
 * description paragraph below. Initialize runs layout itself so it can set Height to the
 * description's bottom edge. Height is set only there, so later width changes re-place the
 * children without resizing the header.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using System;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
	public class AchievementsListHeaderView : UIView
	{
		private const int SideInset = 160;

		private UILabel titleLabel;

		private UILabel descriptionLabel;

		/// <summary>
		/// Run by the back button click; when it is null, the click does nothing.
		/// </summary>
		public Action BackButtonAction { get; set; }

		public UIIconButton BackButton;

		protected override void Initialize()
		{
			base.Initialize();
			BackButton = ButtonFactory.CreateIconButton(this.transform, Resources.Load<Sprite>("Images/Workouts/Icons/icon-back"));
			BackButton.name = "BackButton";
			BackButton.OnClick.AddListener(delegate
			{
				if (BackButtonAction != null)
				{
					BackButtonAction();
				}
			});
			titleLabel = LabelFactory.Create(this.transform, I18n.Other.Get("profileAchievementsTitle").ToUpper(), 80, Fonts.Workouts.BarlowCondensed600);
			titleLabel.name = "titleLabel";
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.TrimSize();
			descriptionLabel = LabelFactory.Create(this.transform, I18n.Other.Get("achievementsDescription"), 18, Fonts.Workouts.Roboto400);
			descriptionLabel.name = "descriptionLabel";
			descriptionLabel.Color = Colors.Workouts.Light;
			descriptionLabel.Alignment = TextAnchor.MiddleLeft;
			descriptionLabel.TrimSize();
			// The explicit layout pass is needed because descriptionLabel.Bottom only has a
			// meaningful value after the label has been positioned.
			LayoutChildren();
			base.Height = descriptionLabel.Bottom;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			BackButton.CenterX = 80f;
			BackButton.CenterY = 120f;
			// The 160 inset is twice the back button's centre x of 80, so the title and
			// description start at a shared left edge.
			titleLabel.Left = SideInset;
			titleLabel.CenterY = BackButton.CenterY;
			// The description spans half of the width left after both 160 insets. For example,
			// Width 1920 gives (1920 - 320) / 2 = 800.
			descriptionLabel.Width = (base.Width - 320f) / 2f;
			descriptionLabel.Left = SideInset;
			descriptionLabel.Top = titleLabel.Bottom + 48f;
		}
	}
}
