/*
 * Builds a vertically scrolling career screen with a back button, title, description, more-info
 * button, current-level, distribution and lifetime-points views, and a timeline. Initialize
 * creates every child under the scroll view's content. The controller added in Awake calls the
 * public Set methods to push data into the child views. LayoutChildren then stacks the rows top to
 * bottom from a running offsetY and sizes the scrollable content to end below the timeline.
 * Setting NeedsLayoutChildren after timeline data or item changes makes layout run again, so the
 * content height follows the timeline.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Settings;
using Sydenor.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.UserProfile.Career.Timeline;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.UserProfile.Career
{
    public abstract class CareerDetailScreenBase : BaseWorkoutScreen
    {
        /// <summary>
        /// Icon shown on the right of the more-info button, used only when an external browser is
        /// available.
        /// </summary>
        private const string IconPath = "Images/Workouts/Icons/icon-launch";

        public override string DisplayName => I18n.Other.Get("myCareer");

        private CareerDetailScreenController controller;
        private UIScrollView contentScrollView;
        private UILabel titleLabel;
        private UILabel descriptionLabel;
        protected CurrentCareerLevelView CareerLevelView;
        protected CareerDistributionView DistributionView;
        protected LifetimeCareerPointsView LifetimeCareerPointsView;
        private UILabel timelineLabel;
        protected UIIconButton BackButton;
        protected UIButton MoreInfoButton;
        protected CareerTimelineView CareerTimelineView;

        protected override void Awake()
        {
            base.Awake();
            // The controller's own Awake finds this screen with GetComponent on the same
            // GameObject, and its Start reads career data and calls the Set methods below.
            controller = AddComponent<CareerDetailScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            contentScrollView.Horizontal = false;
            // Horizontal scrolling is switched off and the vertical scrollbar's GameObject is
            // destroyed, so no scrollbar is drawn.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            // Every child from here on is parented to the scroll content, so it all scrolls as
            // one; the back button simply closes the screen.
            BackButton = ButtonFactory.CreateIconButton(contentScrollView.Content.transform, Resources.Load<Sprite>(BackButtonPath));
            BackButton.name = "BackButton";
            BackButton.OnClick.AddListener(Close);

            titleLabel = LabelFactory.Create(contentScrollView.Content.transform, I18n.Other.Get("myCareer").ToUpper(), 80, Fonts.Workouts.BarlowCondensed600 );
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Alignment = TextAnchor.UpperLeft;

            descriptionLabel = LabelFactory.Create(contentScrollView.Content.transform, I18n.Other.Get("careerDescription"), 18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Alignment = TextAnchor.UpperLeft;

            // Without an external browser the button is still created, so layout and desktop
            // navigation can use it, but it has no icon, no click handler and is not interactable.
            if(AppConfig.CanUseExternalBrowser)
            {
                MoreInfoButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, I18n.Other.Get("moreInfoAtSydenor"), Resources.Load<Sprite>(IconPath),
                ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Right);
                MoreInfoButton.GetAnalytics().Init("CareerDetail_MoreInfoButton", "CareerDetailScreen_MoreInfoButton");
                MoreInfoButton.OnClick.AddListener(OnMoreInfoButtonClicked);
            } 
            else
            {
                MoreInfoButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, I18n.Other.Get("moreInfoAtSydenor"));
                MoreInfoButton.ButtonComponent.interactable = false;
            }
            MoreInfoButton.name = "MoreInfoButton";
            // Shows the button's image at half its native pixel size before the button sizes its
            // width to fit.
            MoreInfoButton.Image.Size = MoreInfoButton.Image.NativeSize / 2;
            MoreInfoButton.SetPreferredWidth();
            CareerLevelView = UIRect.Create<CurrentCareerLevelView>(contentScrollView.Content.transform);
            CareerLevelView.name = "CareerLevelView";
            DistributionView = UIRect.Create<CareerDistributionView>(contentScrollView.Content.transform);
            DistributionView.name = "DistributionView";
            LifetimeCareerPointsView = UIRect.Create<LifetimeCareerPointsView>(contentScrollView.Content.transform);
            LifetimeCareerPointsView.name = "LifetimeCareerPointsView";

            timelineLabel = LabelFactory.Create(contentScrollView.Content.transform, 16, FontTypeFace.Proportional);
            timelineLabel.name = "timelineLabel";
            timelineLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            timelineLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            timelineLabel.Alignment = TextAnchor.UpperLeft;
            timelineLabel.Font = Fonts.Workouts.BarlowCondensed500;
            timelineLabel.FontSize = 56;
            timelineLabel.Color = Colors.Workouts.White;
            timelineLabel.Text = I18n.Other.Get("careerTimeline").ToUpper();

            CareerTimelineView = UIRect.Create<CareerTimelineView>(contentScrollView.Content.transform);
            // Timeline item changes go through a virtual method so subclasses can add work on top
            // of the relayout.
            CareerTimelineView.ItemsChanged = OnTimelineViewItemsChanged;
        }

        /// <summary>
        /// levelNumber is the one-based level shown on the level view. croppedLevelNum is that
        /// level capped by the controller to the distribution length, or -1 with no distribution,
        /// and is what the graph highlights.
        /// </summary>
        public void SetCareerData(CareerMainLevelData currentMainLevel, int levelNumber, int croppedLevelNum, DateTime? completionDateUtc, int userCareerPointsPercentile)
        {
            CareerLevelView.Set(currentMainLevel.BadgeData.Url, currentMainLevel.Title.ToUpper(), levelNumber, currentMainLevel.GetColor(), completionDateUtc);
            DistributionView.SetUserCareerData(croppedLevelNum, currentMainLevel, userCareerPointsPercentile);
        }

        public void SetDistributionGraphData(float[] userLevelDistributionData)
        {
            DistributionView.SetStatisticalData(userLevelDistributionData);
        }

        public void SetLifetimeCareerPoints(int value)
        {
            LifetimeCareerPointsView.Set(value);
        }

        public void SetCareerTimelineData(CareerManager careerManager)
        {
            CareerTimelineView.SetTimelineData(careerManager);
            // The timeline's height depends on its data, so layout must rerun to recompute the
            // scroll content height.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The button is disabled and an activity indicator is shown while the controller resolves
        /// and opens the URL. The earlier interactable state is restored afterwards. If the screen
        /// was destroyed during the await, nothing more is touched.
        /// </summary>
        protected async void OnMoreInfoButtonClicked()
        {
            var interactable = MoreInfoButton.Interactable;
            MoreInfoButton.Interactable = false;
            ShowActivityIndicator();
            await controller.RedirectToCareerInfo();
            if (IsDestroyed())
                return;
            MoreInfoButton.Interactable = interactable;
            HideActivityIndicator();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The scroll view fills the area below the top bar, anchored at its top centre.
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0f, 0.5f, 0f, 0f, topBar.Bottom, 0f, 0f);

            // offsetY holds the bottom of the last placed row, and each following row starts 48
            // units below it.
            var offsetY = 0f;

            // Header row: back button centred at x 80, title starting at 160, and more-info
            // right-aligned 160 from the right edge, all on the back button's centre y of 120.
            BackButton.CenterX = 80;
            BackButton.CenterY = offsetY + 120;

            MoreInfoButton.Right = Width - 160;
            MoreInfoButton.CenterY = BackButton.CenterY;

            titleLabel.TrimSize();
            titleLabel.Left = 160;
            titleLabel.CenterY = BackButton.CenterY;

            offsetY = titleLabel.Bottom;

            descriptionLabel.TrimSize(FromReferenceWidth(784));
            descriptionLabel.Left = 160;
            descriptionLabel.Top = offsetY + 48;

            offsetY = descriptionLabel.Bottom;

            // Level row: the level view sits on the left, lifetime points is right-aligned, and
            // both side views are vertically centred on the level view; offsetY advances by the
            // level view's bottom only.
            CareerLevelView.Width = FromReferenceWidth(784);
            CareerLevelView.Left = 160;
            CareerLevelView.Top = offsetY + 48;

            offsetY = CareerLevelView.Bottom;

            LifetimeCareerPointsView.Width = FromReferenceWidth(240);
            LifetimeCareerPointsView.CenterY = CareerLevelView.CenterY;
            LifetimeCareerPointsView.Right = Width - 160;

            DistributionView.Width = FromReferenceWidth(512);
            // The distribution view is centred in the gap between its neighbours, e.g. level view
            // right 944 and points left 1520 give centre x 1232.
            DistributionView.CenterX = (CareerLevelView.Right + LifetimeCareerPointsView.Left) / 2;
            DistributionView.CenterY = CareerLevelView.CenterY;

            timelineLabel.TrimSize();
            timelineLabel.Position = new Vector2(160, offsetY + 48);

            offsetY = timelineLabel.Bottom;

            // The timeline spans the width minus 160 on each side. Its preferred height fixes its
            // bottom, and 96 below that becomes the content height, which sets how far the screen
            // scrolls.
            CareerTimelineView.Width = Width - 320;
            CareerTimelineView.CenterX = Width / 2;
            CareerTimelineView.Top = offsetY + 40;
            CareerTimelineView.SetPreferredHeight();

            contentScrollView.Content.Height = CareerTimelineView.Bottom + 96;
        }

        protected virtual void OnTimelineViewItemsChanged()
        {
            NeedsLayoutChildren = true;
        }
    }
}
