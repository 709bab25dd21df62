/*
 * Draws a training plan as a large card: a background image loaded from a URL with a gradient
 * overlay above it, colored tag chips along the top, and either duration and workload info views
 * or a progress view. Initialize builds the child views once. Set fills them from a
 * TrainingPlanItem and starts the image load, and the load callback shows the image and the
 * overlay. LayoutChildren then places the tags and sizes both image layers to the card. Each
 * change sets NeedsLayoutChildren, so positions settle on the next layout pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.Cards;
using Sydenor.UI.Workout.SelectWorkout;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using UnityEngine;

namespace Sydenor.UI.Workout.TrainingPlan
{
	public class TrainingPlanCard : CardBig
	{
		private const float TagHeight = 24;

		protected Sydenor.UI.Common.UICachedRawImageView BackgroundImage;
		protected UIRawImageView OverlayImage;

		private readonly List<UIView> tags = new List<UIView>();

		protected WorkoutDetailLabelView DurationView;
		protected WorkoutDetailLabelView WorkloadView;
		protected ProgressDetailInfoView ProgressView;

		protected override void Initialize()
		{
			base.Initialize();

			MaskChildren = true;

			OverlayImage = Create<UIRawImageView>(transform, "OverlayImage");
			OverlayImage.Active = false;
			// The surface color is fully opaque up to 12% of the width, fades to transparent by
			// 96%, and stays transparent to the right edge.
			OverlayImage.Texture = CreateGradient(
				gradientMax: Colors.Workouts.Surface,
				opacity: new[] { 1f, 1f, 0f, 0f },
				gradientPositions: new[] { 0f, 0.12f, 0.96f, 1f }
			);

			OverlayImage.SetAsFirstSibling();

			// The background is created after the overlay and is also moved to first sibling, so
			// it ends up behind the overlay.
			BackgroundImage = Create<Sydenor.UI.Common.UICachedRawImageView>(transform, "BackgroundImage");
			BackgroundImage.Active = false;
			BackgroundImage.Top = -1;
			BackgroundImage.Left = 150;

			// push BG back to make clean layering
			BackgroundImage.SetAsFirstSibling();

			// info views
			DurationView = AddInfoView<WorkoutDetailLabelView>("DurationView");
			DurationView.SetTitles(I18n.Workout.Get("trainingPlanDurationTitle"), I18n.Workout.Get("trainingPlanDurationFootnote"));

			WorkloadView = AddInfoView<WorkoutDetailLabelView>("WorkloadView");
			WorkloadView.SetTitles(I18n.Workout.Get("trainingPlanWorkloadTitle"), I18n.Workout.Get("trainingPlanWorkloadFootnote"));

			ProgressView = AddInfoView<ProgressDetailInfoView>("ProgressView");
			ProgressView.Width = 560;
		}

		public virtual void Set(TrainingPlanItem data)
		{
			// A null item only marks the card as a placeholder and leaves the previous content in
			// place.
			IsPlaceholder = data is null;

			if (data is null)
				return;

			Set(data.Name, data.Description);

			DurationView.SetContent(I18n.Workout.Get("trainingPlanDurationValue", data.BlocksCount));
			WorkloadView.SetContent(I18n.Workout.Get("trainingPlanWorkloadValue", Mathf.RoundToInt((float)data.AverageWorkloadPerWeek.TotalHours)));

			// Progress shows only when a last session exists, it is not cancelled, and the plan
			// has at least one unit. The unit check also keeps the division below from dividing by
			// zero.
			bool hasProgress = data.LastUserSession is { State: not TrainingPlanSessionState.Cancelled } && data.TrainingUnitsCount > 0;

			DurationView.Active = WorkloadView.Active = !hasProgress;
			ProgressView.Active = hasProgress;

			if (hasProgress)
			{
				// Any state other than InProgress counts every unit as completed. For 12 units
				// with 5 finished, the bar shows 5/12 ≈ 0.42 while in progress and 12/12 = 1
				// otherwise. The float type keeps the division fractional.
				float completedUnitsCount = data.State == TrainingPlanState.InProgress ? data.LastUserSession.FinishedUnitsCount : data.TrainingUnitsCount;

				ProgressView.SetContent(completedUnitsCount / data.TrainingUnitsCount);

				string progressTitle = I18n.Workout.Get("trainingPlanProgressTitle", completedUnitsCount, data.TrainingUnitsCount);
				string startedOn = I18n.Workout.Get("trainingPlanProgressStartedOn", data.LastUserSession.StartTime.ToShortDateString());
				string hoursRidden = I18n.Workout.Get("trainingPlanProgressHoursRidden", data.LastUserSession.ElapsedTime.TotalHours.ToString("0.0"));

				ProgressView.SetTitles(progressTitle, startedOn + "      •      " + hoursRidden);
			}

			// Old tag views are destroyed before new ones are added, so repeated Set calls never
			// stack tags. A null Tags list leaves the card with no tags.
			ClearTags();
			data.Tags?.ForEach(AddTag);

			// The handler and URL are assigned only when there is a non-empty URL. Otherwise the
			// image view keeps whatever state and URL it had before.
			if (!string.IsNullOrEmpty(data.BackgroundImageUrl?.AbsoluteUri))
			{
				BackgroundImage.Loaded = OnBackgroundImageLoaded;
				BackgroundImage.Url = data.BackgroundImageUrl?.AbsoluteUri;
			}
		}

		protected virtual void OnBackgroundImageLoaded()
		{
			OverlayImage.Active = BackgroundImage.Active = true;
		}

		private void ClearTags()
		{
			tags.ForEach(tag => Destroy(tag.gameObject));
			tags.Clear();

			NeedsLayoutChildren = true;
		}

		private void AddTag(TrainingPlanTag data)
		{
			UIView tagView = Create<UIView>(transform, "tag_" + data.Name);
			tagView.Height = TagHeight;
			tagView.SetCornerRadius(4);
			tagView.BorderWidth = 1;
			tagView.BorderColor = data.Color;

			UILabel tagLabel = Create<UILabel>(tagView.transform, "tag_text");
			tagLabel.FontSize = 12;
			tagLabel.Color = data.Color;
			tagLabel.Text = data.Name?.ToUpper();
			tagLabel.TrimSize();

			// Chip width is the trimmed text width plus 20. Centering the label then leaves 10 on
			// each side.
			tagView.Width = tagLabel.Width + 20;

			tagLabel.Center = tagView.Size * 0.5f;

			tags.Add(tagView);

			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			// This is set before the base layout runs, so that same pass uses it.
			TextTopPosition = 80;

			base.LayoutChildren();

			for (int i = 0; i < tags.Count; i++)
			{
				// Tags sit in one row at y 48, starting at x 48 with a gap of 8. For example,
				// widths of 60 and 80 give left edges of 48 and 116.
				tags[i].Left = i == 0 ? 48 : tags[i - 1].Right + 8;
				tags[i].Top = 48;
			}

			// Unity clips the last pixel of images in a scrollrect so add some extra height
			BackgroundImage.Size = new Vector2(Size.x, Size.y + 2);
			// The overlay matches the card exactly. Only the background image gets the extra
			// height.
			OverlayImage.Size = Size;
		}

		protected static Texture CreateGradient(Color gradientMax, [NotNull] IEnumerable<float> opacity, [NotNull] float[] gradientPositions)
		{
			// Each opacity entry becomes one color with the same RGB. These colors are passed with
			// gradientPositions to build a texture 256 wide and 1 high.
			Color[] gradientMaxList = opacity.Select(op => new Color(gradientMax.r, gradientMax.g, gradientMax.b, op)).ToArray();

			return Graphics2DUtils.CreateHorizontalLinearGradientTexture(256, 1, gradientMaxList, gradientPositions, 0, 1);
		}
	}
}
