/*
 * One sublevel row of the career timeline, adding two right-hand columns to the base row: days to
 * complete and the gained date, each shown as a value above a title. The isCompleted, isCurrent
 * and careerPointsView members come from the base class. The UpdateState override hides both
 * columns unless the row is completed. It colours the values Jonquil for the current row and
 * White80 for other completed rows.
 */
using PeldaRia.UI;
using Sydenor.Backend.Career;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using System;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
	public class CareerTimelineSublevelView : BaseCareerTimelineLevelView
	{
		private const float ReferenceWidth = 1420f;

		private UILabel daysToCompleteValueLabel;

		private UILabel daysToCompleteTitleLabel;

		private UILabel gainedDateValueLabel;

		private UILabel gainedDateTitleLabel;

		protected override void Initialize()
		{
			base.Initialize();
			// Sets a default width; the timeline later sets each sublevel row's width during
			// layout.
			base.Width = ReferenceWidth;
			daysToCompleteValueLabel = CreateValueLabel();
			daysToCompleteValueLabel.name = "daysToCompleteValueLabel";
			daysToCompleteValueLabel.Color = Colors.Workouts.White80;
			daysToCompleteTitleLabel = CreateTitleLabel();
			daysToCompleteTitleLabel.name = "daysToCompleteTitleLabel";
			gainedDateValueLabel = CreateValueLabel();
			gainedDateValueLabel.name = "gainedDateValueLabel";
			gainedDateValueLabel.Color = Colors.Workouts.White80;
			gainedDateTitleLabel = CreateTitleLabel();
			gainedDateTitleLabel.name = "gainedDateTitleLabel";
			// Runs last so that all four labels exist before their Hidden and Color values are
			// set.
			UpdateState();
		}

		public void SetDaysToComplete(int days)
		{
			// Any value below 1 is shown as "< 1". For example, 0 shows "< 1" and 3 shows "3".
			daysToCompleteValueLabel.Text = ((days < 1) ? "< 1" : days.ToString());
			daysToCompleteTitleLabel.Text = I18n.Other.Get("careerDaysToComplete").ToUpper();
			NeedsLayoutChildren = true;
		}

		public void SetGainedDate(DateTime dateUtc)
		{
			gainedDateValueLabel.Text = FormatDate(dateUtc);
			gainedDateTitleLabel.Text = I18n.Other.Get("careerGained").ToUpper();
			NeedsLayoutChildren = true;
		}

		protected override void UpdateState()
		{
			base.UpdateState();
			// All four column labels share one visibility rule, so an incomplete sublevel shows
			// neither column.
			daysToCompleteValueLabel.Hidden = !isCompleted;
			daysToCompleteTitleLabel.Hidden = !isCompleted;
			gainedDateValueLabel.Hidden = !isCompleted;
			gainedDateTitleLabel.Hidden = !isCompleted;
			if (isCompleted)
			{
				if (isCurrent)
				{
					daysToCompleteValueLabel.Color = Colors.Workouts.Jonquil;
					gainedDateValueLabel.Color = Colors.Workouts.Jonquil;
				}
				else
				{
					daysToCompleteValueLabel.Color = Colors.Workouts.White80;
					gainedDateValueLabel.Color = Colors.Workouts.White80;
				}
			}
			else
			{
				daysToCompleteValueLabel.Color = Colors.Workouts.White40;
				gainedDateValueLabel.Color = Colors.Workouts.White40;
			}
		}

		protected override Color GetSeparatorColor()
		{
			return Colors.Workouts.White8;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// Three right-aligned columns sit at fixed offsets from the right edge: 48 for the
			// gained date, 240 for days, and 520 for points. For example, Width 1300 gives right
			// edges of 1252, 1060 and 780.
			float columnRight = base.Width - 48f;
			gainedDateValueLabel.TrimSize();
			gainedDateValueLabel.Right = columnRight;
			// Values are centred at 37.5% of the height and titles at 62.5%. For example, a height
			// of 80 gives centres at 30 and 50.
			gainedDateValueLabel.CenterY = 0.375f * base.Height;
			gainedDateTitleLabel.TrimSize();
			gainedDateTitleLabel.Right = columnRight;
			gainedDateTitleLabel.CenterY = 0.625f * base.Height;
			columnRight = base.Width - 240f;
			daysToCompleteValueLabel.TrimSize();
			daysToCompleteValueLabel.Right = columnRight;
			daysToCompleteValueLabel.CenterY = gainedDateValueLabel.CenterY;
			daysToCompleteTitleLabel.TrimSize();
			daysToCompleteTitleLabel.Right = columnRight;
			daysToCompleteTitleLabel.CenterY = gainedDateTitleLabel.CenterY;
			columnRight = base.Width - 520f;
			careerPointsView.TrimSize();
			careerPointsView.Right = columnRight;
			careerPointsView.CenterY = base.Height / 2f;
		}

		/// <summary>
		/// Builds a right-aligned grey title label that wraps horizontally and truncates
		/// vertically. Its font is replaced after creation with the Roboto500 face at size 16.
		/// </summary>
		private UILabel CreateTitleLabel()
		{
			UILabel label = LabelFactory.Create(this.transform, 16, FontTypeFace.Proportional);
			label.Color = Colors.Workouts.White40;
			label.HorizontalOverflow = HorizontalWrapMode.Wrap;
			label.VerticalOverflow = VerticalWrapMode.Truncate;
			label.Alignment = TextAnchor.MiddleRight;
			label.Font = Fonts.Workouts.Roboto500;
			label.FontSize = 16f;
			return label;
		}
	}
}
