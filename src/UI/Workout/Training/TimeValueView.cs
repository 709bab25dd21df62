/*
 * Draws a two-part time badge: a white-bordered box holding an upper-cased caption, and a solid
 * white box holding the time value in black. SetTimeType picks the caption, font sizes and height,
 * then fixes the overall width. LayoutChildren puts the two boxes side by side, pads each label by
 * 12 on both sides and centres it.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
	public class TimeValueView : UIView
	{
		protected override void Initialize()
		{
			base.Initialize();
			timeBackground = UIRect.Create<UIView>(base.transform);
			timeBackground.BorderWidth = 1f;
			timeBackground.BorderColor = Colors.Workouts.White;
			timeLabel = LabelFactory.Create(timeBackground.transform, 16, FontTypeFace.Proportional);
			timeLabel.Font = Fonts.Workouts.Roboto700;
			timeLabel.Color = Colors.Workouts.White;
			timeLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			timeValueBackground = UIRect.Create<UIView>(base.transform);
			timeValueBackground.BackgroundColor = Colors.Workouts.White;
			timeValueLabel = LabelFactory.Create(timeValueBackground.transform, 16, FontTypeFace.Proportional);
			timeValueLabel.Font = Fonts.Workouts.Roboto900;
			timeValueLabel.Color = Colors.Workouts.Black;
			timeValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
		}

		public void SetTimeType(TimeValuesViewController.TimeType timeType)
		{
			switch (timeType)
			{
			case TimeValuesViewController.TimeType.Actual:
				// The Actual case uses a larger value font and a taller badge (20 and 36) than
				// Remaining (16 and 32).
				timeLabel.Text = I18n.Workout.Get("time").ToUpper();
				timeLabel.FontSize = 16f;
				timeValueLabel.FontSize = 20f;
				Height = 36f;
				break;
			case TimeValuesViewController.TimeType.Remaining:
				timeLabel.Text = I18n.Workout.Get("eta").ToUpper();
				timeLabel.FontSize = 16f;
				timeValueLabel.FontSize = 16f;
				Height = 32f;
				break;
			}
			timeLabel.TrimSize();
			// The value label is measured with the placeholder "00:00:00" and its real text is
			// then put back, so the badge width does not follow the digits shown.
			string currentText = timeValueLabel.Text;
			timeValueLabel.Text = "00:00:00";
			timeValueLabel.TrimSize();
			timeValueLabel.Text = currentText;
			// Each box is its label plus 24 of padding, so for a 40-wide caption and a 70-wide
			// value the badge is 40 + 70 + 48 = 158 wide.
			Width = timeLabel.Width + timeValueLabel.Width + 48f;
		}

		public void UpdateValue(string value)
		{
			// The label is not trimmed here, so it keeps the width measured in SetTimeType.
			timeValueLabel.Text = value;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			timeBackground.Size = new Vector2(timeLabel.Width + 24f, Height);
			timeBackground.Position = Vector2.zero;
			timeLabel.Center = timeBackground.Size * 0.5f;
			timeValueBackground.Size = new Vector2(timeValueLabel.Width + 24f, Height);
			timeValueBackground.Position = timeBackground.Position + new Vector2(timeBackground.Width, 0f);
			timeValueLabel.Center = timeValueBackground.Size * 0.5f;
		}

		private const float HorizontalPadding = 12f;

		private UIView timeBackground;

		private UILabel timeLabel;

		private UIView timeValueBackground;

		private UILabel timeValueLabel;
	}
}
