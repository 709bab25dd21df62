/*
 * Draws a rounded card for the active live segment: a dark foreground band with a progress bar,
 * plus name, time and distance labels below it. Setters push text and progress straight into the
 * child views, while LayoutChildren positions them relative to the current size. Show and Hide
 * fade the whole view's alpha, and the `showing`/`hiding` flags let a new call cancel an opposite
 * fade already in progress.
 */
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Training.LiveSegment
{
	public class LiveSegmentProgressView : UIView
	{
		#region Private variables

		const float DefaultWidth = 200;
		const float DefaultHeight = 80;

		const float ForegroundBottomInset = 40;
		const float HorizontalInset = 16;
		const float ProgressBarInset = 4;

		const float AlphaAnimationDuration = 0.5f;

		UIView foregroundView;
		UIView progressBarOutline;
		UIView progressBar;
		UILabel segmentNameLabel;
		UILabel distanceLabel;
		UILabel timeLabel;
		float progress = 0;
		bool showing;
		bool hiding;

		#endregion

		#region Initialization

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(DefaultWidth, DefaultHeight);
			BackgroundColor = Colors.DarkGray;
			SetCornerRadius(HorizontalInset);

			// Computed from the default width of 200, giving 168. The labels and the progress
			// outline keep this width even if the view is resized later.
			var labelWidth = Width - 2 * HorizontalInset;
			var labelHeight = 20f;

			foregroundView = UIRect.Create<UIView>(transform, "foregroundView");
			foregroundView.SetCornerRadius(HorizontalInset);
			foregroundView.BackgroundColor = Colors.Black;

			progressBarOutline = UIRect.Create<UIView>(foregroundView.transform, "progressBarOutline");
			progressBarOutline.Height = 16;
			progressBarOutline.Width = labelWidth;
			progressBarOutline.BackgroundColor = Color.clear;
			progressBarOutline.BorderWidth = 2;
			progressBarOutline.BorderColor = Colors.DarkGray;
			progressBarOutline.SetCornerRadius(float.MaxValue);

			progressBar = UIRect.Create<UIView>(progressBarOutline.transform, "progressBar");
			progressBar.Height = 8;
			progressBar.BackgroundColor = Colors.Strava;
			progressBar.SetCornerRadius(float.MaxValue);

			segmentNameLabel = UIRect.Create<UILabel>(transform, "segmentNameLabel");
			segmentNameLabel.Size = new Vector2(labelWidth, labelHeight);
			segmentNameLabel.Font = Fonts.WorkSansBold;
			segmentNameLabel.FontSize = 12;
			segmentNameLabel.Alignment = TextAnchor.MiddleLeft;
			segmentNameLabel.Color = Colors.White;
			segmentNameLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Wrap;
			segmentNameLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;

			distanceLabel = UIRect.Create<UILabel>(transform, "distanceLabel");
			distanceLabel.Size = new Vector2(labelWidth, labelHeight);
			distanceLabel.Font = Fonts.WorkSansBold;
			distanceLabel.FontSize = 12;
			distanceLabel.Alignment = TextAnchor.UpperRight;
			distanceLabel.Color = Colors.White;
			distanceLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Wrap;
			distanceLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;

			timeLabel = UIRect.Create<UILabel>(transform, "timeLabel");
			timeLabel.Size = new Vector2(labelWidth, labelHeight);
			timeLabel.Font = Fonts.WorkSansBold;
			timeLabel.FontSize = 12;
			timeLabel.Alignment = TextAnchor.UpperLeft;
			timeLabel.Color = Colors.White;
			timeLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Wrap;
			timeLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;
		}
		#endregion

		#region Methods

		public void SetName(string name)
		{
			segmentNameLabel.Text = name;
		}

		public void SetProgress(float value)
		{
			// Progress is kept in 0..1, so the bar never grows past its outline or shrinks below
			// zero width.
			progress = Mathf.Clamp01(value);
			progressBar.Width = CalculateProgressBarWidth();
		}

		public void SetDistance(string distance)
		{
			distanceLabel.Text = distance;
		}

		public void SetTime(string time)
		{
			timeLabel.Text = time;
		}

		public void Show(bool animated = false, Action completed = null)
		{
			// A show cancels any running fade-out before looking at the current alpha.
			if (hiding)
			{
				StopAlphaAnimation();
				hiding = false;
			}

			// Already fully visible, so the callback runs at once without starting an animation.
			if (Alpha == 1)
			{
				showing = false;
				completed?.Invoke();
				return;
			}

			if (animated)
			{
				// A second animated show during a running fade-in returns without ever calling its
				// own `completed`; only the first caller's callback fires.
				if (showing)
					return;

				showing = true;
				// The fade time scales with how far alpha still has to move, so from alpha 0.4 it
				// lasts 0.6 × 0.5 = 0.3 s.
				var duration = Mathf.Clamp01(1 - Alpha) * AlphaAnimationDuration;
				SetAlphaAnimated(1, duration, () =>
				{
					showing = false;
					completed?.Invoke();
				});
				return;
			}

			// A non-animated show stops any fade first, so a pending animation can't overwrite the
			// alpha set here.
			StopAlphaAnimation();
			Alpha = 1;
			showing = false;
			completed?.Invoke();
		}

		public void Hide(bool animated = false, Action completed = null)
		{
			if (showing)
			{
				StopAlphaAnimation();
				showing = false;
			}

			if (Alpha == 0)
			{
				hiding = false;
				completed?.Invoke();
				return;
			}

			if (animated)
			{
				if (hiding)
					return;

				hiding = true;
				// Hide mirrors Show: from alpha 0.4 the fade-out lasts 0.4 × 0.5 = 0.2 s, and an
				// animated hide during a running fade-out is ignored the same way.
				var duration = Mathf.Clamp01(Alpha) * AlphaAnimationDuration;
				SetAlphaAnimated(0, duration, () =>
				{
					hiding = false;
					completed?.Invoke();
				});
				return;
			}

			StopAlphaAnimation();
			Alpha = 0;
			hiding = false;
			completed?.Invoke();
		}

		#endregion

		#region Helpers

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The foreground fills the top of the card, leaving 40 units at the bottom for the
			// labels; at the default height of 80 each part gets 40.
			foregroundView.Size = new Vector2(Width, Height - ForegroundBottomInset);
			foregroundView.Position = Vector2.zero;

			progressBarOutline.Center = foregroundView.Size / 2f;

			progressBar.Left = ProgressBarInset;
			// Centres the 8-high bar vertically inside the 16-high outline, which leaves 4 units
			// above and below.
			progressBar.CenterY = progressBarOutline.Height / 2f;

			// The time and distance labels share the same rectangle along the bottom edge. They
			// are told apart only by their left and right text alignment.
			timeLabel.Left = HorizontalInset;
			timeLabel.Bottom = Height;

			distanceLabel.Left = HorizontalInset;
			distanceLabel.Bottom = Height;

			segmentNameLabel.Left = HorizontalInset;
			// The name label sits directly above the time label, so it must be placed after the
			// time label's position is set.
			segmentNameLabel.Bottom = timeLabel.Top;
		}

		private float CalculateProgressBarWidth()
		{
			// Leaves a 4-unit inset on each side: with an outline width of 168 the bar spans
			// 0..160, so a progress of 0.5 gives a width of 80.
			return progress * (progressBarOutline.Width - 2 * ProgressBarInset);
		}

		#endregion
	}
}
