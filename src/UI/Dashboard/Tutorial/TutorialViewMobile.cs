/*
 * Mobile tutorial layout for dashboards whose tiles can sit inside a horizontal scroll view. When
 * a step's view is inside a scroll view, FocusChanged scrolls the content to bring it into place
 * and highlights it at its position relative to the scroll view's parent. The info panel then goes
 * right of the highlight, or left of it for the last active child. Views outside a scroll view
 * keep the base Top and Bottom placement.
 */
using PeldaRia.UI.Util;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.User;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialViewMobile : TutorialViewBase
    {
        /// <summary>
        /// Fixed panel width and a smaller description font for the narrow screen, set right after
        /// the base creates InfoView.
        /// </summary>
        private const int MobileInfoViewWidth = 410;
        private GameObject lastScrollChild;

        protected override void Initialize()
        {
            base.Initialize();

            InfoView.ViewWidth = MobileInfoViewWidth;
            InfoView.DescriptionFontSize = 16f;
        }

        public override void FocusChanged(TutorialStep tutorialStep)
        {
            // The overlay is set before base.FocusChanged, so the panel switch and the layout
            // request come after the highlight is in place.
            if (tutorialStep.View == null)
            {
                overlayView.Clear();
            }
            else
            {
                // For a mobile challenges view, the highlight covers its first challenge view
                // rather than the whole view.
                var view = tutorialStep.View is ChallengesViewMobile challenges
                    ? challenges.GetFirstChallengeView()
                    : tutorialStep.View;
                var scrollView = tutorialStep.View.GetComponentInParent<UIScrollView>();
                if (scrollView != null)
                {
                    // Scrolls so the step's left edge lines up with the start of the content
                    // viewport; the last active child is left where it is.
                    if (tutorialStep.View.gameObject != GetLastScrollChild(scrollView))
                    {
                        scrollView.Content.Left = -tutorialStep.View.Left;
                    }

                    // The position is measured against the scroll view's parent so it is in the
                    // overlay's space after scrolling.
                    view.TryGetPositionInParent(scrollView.Parent.GetComponent<UIRect>(), out var position);
                    overlayView.Set(position, view.Size, view.CornerRadius);
                }
                else
                {
                    overlayView.Set(view);
                }
            }

            base.FocusChanged(tutorialStep);
        }

        protected override InfoViewLocation GetInfoViewLocation(UIView focusedView)
        {
            var scrollView = focusedView.GetComponentInParent<UIScrollView>();
            if (scrollView != null)
            {
                // Inside a scroll view, the last active child gets its panel on the left and every
                // other child on the right.
                return GetLastScrollChild(scrollView) == focusedView.gameObject
                    ? InfoViewLocation.Left
                    : InfoViewLocation.Right;
            }

            var viewType = focusedView.GetType();
            if (viewType == typeof(UserView))
            {
                return InfoViewLocation.Bottom;
            }
            if (viewType == typeof(UIView))
            {
                return InfoViewLocation.Top;
            }

            throw new System.ArgumentException($"Unexpected view type {viewType}");
        }


        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The final step needs nothing here, because the base has already centered its panel.
            if (currentStep == null || currentStep.View == null)
            {
                return;
            }

            FocusChanged(currentStep);
            var scrollView = currentStep.View.GetComponentInParent<UIScrollView>();
            if (currentStep.View != null && scrollView != null)
            {
                var location = GetInfoViewLocation(currentStep.View);
                // The panel's top aligns with the scroll view's top, and the panel sits
                // InfoViewOffset outside the highlight's left or right edge.
                InfoView.Top = scrollView.Top;
                switch (location)
                {
                    case InfoViewLocation.Left:
                        InfoView.Right = overlayView.Rect.xMin - InfoViewOffset;
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Right);
                        break;
                    case InfoViewLocation.Right:
                        InfoView.Left = overlayView.Rect.xMax + InfoViewOffset;
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Left);
                        break;
                }
            }
        }

        private GameObject GetLastScrollChild(UIScrollView scrollView)
        {
            // The first result is kept and returned from then on, so later changes to which scroll
            // children are active are not picked up. If no child is active, nothing is cached and
            // null is returned.
            if (lastScrollChild != null)
            {
                return lastScrollChild;
            }

            // Scans from the end for the last child whose own active flag is set.
            for (var i = scrollView.Content.transform.childCount - 1; i >= 0; i--)
            {
                var child = scrollView.Content.transform.GetChild(i).gameObject;
                if (child.activeSelf)
                {
                    lastScrollChild = child;
                    break;
                }
            }

            return lastScrollChild;
        }
    }
}
