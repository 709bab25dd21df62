/*
 * Desktop tutorial layout: it highlights the focused view through the overlay and places the info
 * panel to its left or right for tile types that call for it. Each layout pass first runs the base
 * layout, which handles Top and Bottom, then reapplies FocusChanged so the overlay follows the
 * view's current position.
 */
using System;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.UpcomingEvents;
using Sydenor.UI.Dashboard.User;
using Sydenor.UI.Dashboard.InstantRides;
using Sydenor.UI.Dashboard.Workout;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Tutorial {
    public class TutorialViewDesktop : TutorialViewBase {

        public override void FocusChanged(TutorialStep tutorialStep) {
            // The base runs first so the panels switch before the overlay is set; a step without a
            // view clears the highlight.
            base.FocusChanged(tutorialStep);
            if (tutorialStep.View == null) {
                overlayView.Clear();
            }
            else {
                overlayView.Set(tutorialStep.View);
            }
        }

        protected override InfoViewLocation GetInfoViewLocation(UIView focusedView) {
            // Types are matched exactly, except RouteTileView, which also matches subclasses. Only
            // a plain UIView gets Top, and any type not listed throws ArgumentException.
            Type viewType = focusedView.GetType();
            if (viewType == typeof(UserView)) {
                return InfoViewLocation.Bottom;
            }
            if (focusedView is RouteTileView) {
                return InfoViewLocation.Right;
            }
            if (viewType == typeof(ChallengesViewDesktop)) {
                return InfoViewLocation.Left;
            }
            if (viewType == typeof(InstantRidesTileView)) {
                return InfoViewLocation.Right;
            }
            if (viewType == typeof(WorkoutTileView)) {
                return InfoViewLocation.Right;
            }
            if (viewType == typeof(UpcomingEventsViewBase)) {
                return InfoViewLocation.Left;
            }
            if(viewType == typeof(UIView)) {
                return InfoViewLocation.Top;
            }

            throw new ArgumentException(string.Format("Unexpected view type {0}", viewType));
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            if (currentStep == null) {
                return;
            }
            // Reapplied on each layout pass so the overlay matches where the focused view now is.
            FocusChanged(currentStep);

            if (currentStep.View != null) {
                var location = GetInfoViewLocation(currentStep.View);
                var tilePos = new UnityEngine.Vector2(currentStep.View.transform.localPosition.x,
                    -currentStep.View.transform.localPosition.y);

                switch (location) {
                    case InfoViewLocation.Left: {
                        // The panel's top aligns with the view's top, and the panel ends
                        // InfoViewOffset short of the view's left edge, with its pointer facing
                        // right toward the view.
                        InfoView.Top = tilePos.y;
                        InfoView.Right = tilePos.x - InfoViewOffset;
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Right);
                    }
                        break;
                    case InfoViewLocation.Right: {
                        // For Right, a view at x 40 that is 200 wide puts the panel's left at 240
                        // + 38 = 278.
                        float stepRight = tilePos.x + currentStep.View.Width;
                        InfoView.Top = tilePos.y;
                        InfoView.Left = stepRight + InfoViewOffset;
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Left);
                    }
                        break;
                }
            }
        }
    }
}
