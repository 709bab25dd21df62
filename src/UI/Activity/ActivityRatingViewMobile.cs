/*
 * Shrinks the desktop rating card to 140 high at the same width, then moves the badge, the labels
 * and the rating row closer together after the desktop layout has run.
 */
#nullable enable

namespace Sydenor.UI.Activity
{
    public class ActivityRatingViewMobile : ActivityRatingViewDesktop
    {
        protected override int ViewHeight => 140;

        protected override void LayoutChildren()
        {
            // The desktop layout sets the sizes and widths; the calls below only move positions.
            base.LayoutChildren();
            iconBackgroundView.Layout(0.5f, 0f, 0.5f, 0f, anchorY: 10f);
            titleLabel.Layout(0.5f, 0f, 0.5f, 0f, anchorY: 57);
            infoTextLabel.Layout(0.5f, 0f, 0.5f, 0f, anchorY: 77);
            RatingView.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 10);
        }
    }
}
