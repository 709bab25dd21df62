/*
 * Fixed-height rating strip with a title and description on the left. An interactive rating view
 * sits at the right edge, with a "no rating yet" status label just left of it. Ratings picked in
 * the rating view pass through RatingChanged, which updates the status label and forwards the
 * value to RatingChangedAction.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity
{
    public class FeedbackView : UIView
    {
        private const int ViewHeight = 72;

        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private UILabel statusLabel;
        private InteractiveRatingView ratingView;

        /// <summary>
        /// Optional listener set by the owner; it is called with each rating after the status label
        /// has been updated.
        /// </summary>
        public Action<int> RatingChangedAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            Height = ViewHeight;
            SetCornerRadius(16);
            BackgroundColor = Colors.Workouts.Surface;

            titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Text = I18n.Workout.Get("rateWorkout");
            titleLabel.TrimSize();

            descriptionLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Text = I18n.Workout.Get("rateWorkoutDescription");
            descriptionLabel.TrimSize();

            statusLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            statusLabel.name = "statusLabel";
            statusLabel.Color = Colors.Workouts.Light;
            statusLabel.Text = I18n.Workout.Get("noRatingYet");
            statusLabel.TrimSize();

            ratingView = UIRect.Create<InteractiveRatingView>(transform);
            ratingView.name = "ratingView";
            ratingView.IconSize = new Vector2(24, 24);
            ratingView.TrimSize();
            // Sends the child's rating through RatingChanged, so the status label and the outer
            // listener stay in step.
            ratingView.RatingChangedAction = (rating) => { RatingChanged(rating); };
        }

        public void RatingChanged(int rating)
        {
            // Any positive rating hides the status text; a rating of 0 shows it again.
            statusLabel.Hidden = rating > 0;
            RatingChangedAction?.Invoke(rating);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0f, 0.5f, 0f, 0.5f, 24f, 0f, 0f, 0f);
            // The description starts 24 units after the title's right edge, so the title must be
            // laid out first.
            descriptionLabel.Layout(0f, 0.5f, 0f, 0.5f, titleLabel.Right + 24f, 0f, 0f, 0f);
            ratingView.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, 24f, 0f);
            // Depends on ratingView.Left, so the rating view is laid out first. The right offset
            // is the rating view's distance from the right edge plus 24; with Width 800 and
            // ratingView.Left 650 it is 174.
            statusLabel.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, Width - ratingView.Left + 24f, 0f);
        }
    }
}
