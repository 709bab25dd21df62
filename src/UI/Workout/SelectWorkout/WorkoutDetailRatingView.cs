/*
 * Detail row that shows an integer rating through a RatingView with 24×24 icons; SetContent passes
 * the value straight to it.
 */
using PeldaRia.UI;
using Sydenor.UI.Workout.Common;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout {

    public class WorkoutDetailRatingView : WorkoutDetailInfoView<int, RatingView> {

        protected override RatingView CreateContentView() {
            var ratingView = UIRect.Create<RatingView>(this.transform);
            ratingView.IconSize = new Vector2(24, 24);

            return ratingView;
        }

        public override void SetContent(int rating) {
            this.content.SetRating(rating);
        }
    }
}
