/*
 * A workout page for a workout that belongs to an active training plan: the plan name goes in the
 * small title above the workout title and duration, and the background comes from the plan rather
 * than from the route. Set stores the plan item before calling the base Set, because that call
 * runs InitBackgroundImage, which this class overrides to read TrainingPlanItem.
 */
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout;

namespace Sydenor.UI.Dashboard.Workout
{
    public class TrainingPlanWorkoutPageView : WorkoutPageView
    {
        public TrainingPlanItem TrainingPlanItem { get; private set; }

        public void Set(WorkoutData data, TrainingPlanItem item)
        {
            TrainingPlanItem = item;
            Set(data);

            SmallTitleLabel.Text = I18n.Dashboard.Get("workoutTileTrainingPlanWorkoutSmallTitle", item.Name);
            // The base Initialize hides the small title, so it is switched back on here.
            SmallTitleLabel.Active = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Stacks small title, main title and duration with VerticalSpace gaps, centred in the
            // page height.
            SmallTitleLabel.Top = (Height - (SmallTitleLabel.Height + MainTitleLabel.Height + DurationLabel.Height +
                                             VerticalSpace)) * .5f;
            MainTitleLabel.Top = SmallTitleLabel.Bottom + VerticalSpace;
            DurationLabel.Top  = MainTitleLabel.Bottom + VerticalSpace;
        }

        protected override void InitBackgroundImage()
        {
            if (!string.IsNullOrEmpty(TrainingPlanItem.BackgroundImageUrl?.AbsoluteUri))
            {
                BackgroundImageView.Url = TrainingPlanItem.BackgroundImageUrl?.AbsoluteUri;
            }
        }
    }
}
