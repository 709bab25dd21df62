/*
 * Holds the parts shared by the tutorial card views: a title label, a description label, page
 * indicators and a Next button with analytics. Subclasses call the Create* helpers from their own
 * Initialize. Each helper parents its element to GetParent(), so that transform must already exist
 * when the helper is called. Fields stay null until the matching helper runs, and subclasses lay
 * them out themselves.
 */
using Sydenor.Backend.Utils;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public abstract class TutorialInfoViewBase : UIView
    {
        protected UILabel titleLabel;
        protected UILabel descriptionLabel;
        protected UIPageControl pageControl;

        /// <summary>
        /// Container for the shared elements; subclasses return either their own transform or a
        /// child background.
        /// </summary>
        protected abstract Transform GetParent();
        
        public UIButton NextButton { get; private set; }
        
        /// <summary>
        /// Returns 0 before CreateDescription has run. The setter reads descriptionLabel with no
        /// null check, so setting it needs the label to exist; a real change forces a layout pass
        /// because the wrapped text height changes.
        /// </summary>
        public float DescriptionFontSize
        {
            get
            {
                if (descriptionLabel == null)
                {
                    return 0;
                }
                
                return descriptionLabel.FontSize;
            }
            
            set
            {
                if (value == descriptionLabel.FontSize)
                {
                    return;
                }

                descriptionLabel.FontSize = value;
                NeedsLayoutChildren = true;
            }
        }
        
        protected void CreateTitle()
        {
            titleLabel = LabelFactory.Create(GetParent(), 36, Fonts.WorkSansBlack);
            titleLabel.name = $"{nameof(titleLabel)}";
            // The title shrinks from at most 36 to fit its box, wraps across lines, and cuts off
            // any text beyond the label's height.
            titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMax = 36;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.Alignment = TextAnchor.UpperLeft;
            titleLabel.Color = Colors.RealBlack;
        }

        protected void CreateDescription()
        {
            descriptionLabel = LabelFactory.Create(GetParent(), 14, Fonts.WorkSansBlack);
            descriptionLabel.name = $"{nameof(descriptionLabel)}";
            descriptionLabel.Alignment = TextAnchor.UpperLeft;
            descriptionLabel.Color = Colors.RealBlack72;
        }

        protected void CreateNextButton()
        {
            NextButton = ButtonFactory.Workouts.CreateDashboardTutorialButton(GetParent(), I18n.General.Get("nextButton"), Colors.Workouts.Malachite, Colors.Workouts.Black, false);
            NextButton.name = $"{nameof(NextButton)}";
            // The page callback runs when the analytics event fires, so it reports the page
            // current at the time of the click.
            NextButton.GetAnalytics().Init("Dashboard_TutorialNext", $"{nameof(TutorialInfoViewBase)}_{nameof(NextButton)}").WithCurrentPageFnc(() => GetPage());
        }

        /// <summary>
        /// Depends on CreatePageControl having run; used as the page value for the button
        /// analytics.
        /// </summary>
        protected string GetPage()
        {
            return pageControl.CurrentPage.ToString();
        }

        protected void CreatePageControl()
        {
            pageControl = UIRect.Create<UIPageControl>(GetParent());
            pageControl.name = $"{nameof(pageControl)}";
            pageControl.IndicatorSize = 7;
            pageControl.ActiveColor = Colors.Workouts.Malachite;
            pageControl.InactiveColor = Colors.Workouts.Light;
        }
    }
}
