/*
 * Shows the closing tutorial card at a fixed 552×442 size, with masked rounded corners and a
 * background texture stretched to fill. It reuses the base class's title, description, page
 * control and a Finish-labelled next button, all created directly under this view's transform. The
 * owner calls Initialize(steps) after creation to set the page count and mark the last page.
 * LayoutChildren stacks everything upward from the bottom-right button, so the card's height comes
 * only from ViewSize and not from its content.
 */
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialFinalInfoView : TutorialInfoViewBase
    {
        private const string BackgroundImagePath = "Images/Backgrounds/dashboard_tutorial_background";
        private const float Inset = 18;

        private static readonly Vector2 ViewSize = new Vector2(552, 442);
        private UIRawImage background;

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            MaskChildren = true;
            // Together with MaskChildren, this clips the background image to the rounded outline.
            SetCornerRadius(16);
            
            background = UIView.Create<UIRawImage>(transform);
            background.name = "background";
            background.Texture = Resources.Load<Texture>(BackgroundImagePath);

            CreateTitle();
            titleLabel.Text = I18n.Dashboard.Get("tutorialFinalStepTitle");
            
            CreateDescription();
            descriptionLabel.Text = I18n.Dashboard.Get("tutorialFinalStepDescription");

            CreateNextButton();
            NextButton.Text = I18n.Dashboard.Get("tutorialFinishButton");
            // Replaces the default next-button analytics set up in CreateNextButton with
            // finish-specific identifiers.
            NextButton.GetAnalytics().Init("Dashboard_FinishTutorial", $"{nameof(TutorialFinalInfoView)}_FinishTutorialButton");

            CreatePageControl();
        }

        protected override Transform GetParent() => transform;

        /// <summary>
        /// The page index is zero-based here. Example: 5 steps gives PageCount 5 and CurrentPage 4,
        /// so the last indicator is active.
        /// </summary>
        public void Initialize(int steps)
        {
            pageControl.PageCount = steps;
            pageControl.CurrentPage = steps - 1;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            background.SetImageSizeToFill( Width, Height);
            
            // The layout runs bottom-up: the button is pinned 18 in from the bottom-right, the
            // description sits 18 above it, and the title sits 11 above the description. Long text
            // therefore grows upward toward the top edge.
            NextButton.SetPreferredWidth();
            NextButton.Right = Width - Inset;
            NextButton.Bottom = Height - Inset;

            descriptionLabel.TrimSize( Width - Inset- Inset);
            descriptionLabel.CenterX = Width / 2;
            descriptionLabel.Bottom = NextButton.Top - Inset;

            const float padding = 11;

            titleLabel.TrimSize( Width - Inset- Inset);
            titleLabel.CenterX = Width / 2;
            titleLabel.Bottom = descriptionLabel.Top - padding;

            pageControl.TrimSize();
            pageControl.Left = Inset;
            // The page indicators share the button's vertical centre so both sit on one row.
            pageControl.CenterY = NextButton.CenterY;
        }
    }
}
