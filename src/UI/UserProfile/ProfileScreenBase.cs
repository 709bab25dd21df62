/*
 * Builds and lays out the user profile screen: a back button and title, an avatar, and a
 * vertically scrolling column of career points, friends, career, achievements, optional personal
 * records and settings views. A ProfileScreenController added in Awake receives the button and
 * view callbacks, while the public Set methods push loaded data into the views. Loading and error
 * states go through UpdateContentVisibility, which hides parts of the screen while the base
 * class's loading indicator or the lazily created ErrorView exists. LayoutChildren switches
 * between a two-column tablet arrangement and a phone arrangement in which the top bar and avatar
 * move into the scroll content.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Settings;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.UserProfile.Career.Achievement;
using Sydenor.UI.UserProfile.Info;
using Sydenor.UI.UserProfile.PersonalRecords;
using Sydenor.UI.UserProfile.Settings;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;


namespace Sydenor.UI.UserProfile
{
    public class ProfileScreenBase : BaseWorkoutScreen
    {
        private UILabel titleLabel;
        private CareerPointsInfoView careerPointsInfoView;
        private LabelInfoView friendsInfoView;

        private ProfileScreenController controller;

        protected UIScrollView ContentScrollView;

        protected UIIconButton BackButton;
        protected UIButton MyActivitiesButton;

        protected AvatarView AvatarView;
        protected CareerView CareerView;
        protected AchievementsView AchievementsView;
        protected SettingsView SettingsView;
        private PersonalRecordsView personalRecordsView;
        protected ErrorView ErrorView;

        /// <summary>
        /// The localized profile title, shown in upper case.
        /// </summary>
        public override string DisplayName => I18n.Other.Get("profileTitle").ToUpper();

        /// <summary>
        /// Design-time widths of the avatar column and the content column; LayoutChildren passes
        /// them through FromReferenceWidth before using them.
        /// </summary>
        private const int LeftColumnReferenceWidth = 544;
        private const int RightColumnReferenceWidth = 976;

        private const string MyActivitiesButtonIconPath = "Images/Workouts/Icons/icon-launch";

        protected override void Awake()
        {
            base.Awake();
            // Initialize binds handlers to controller and reads its PersonalRecordsFeatureFlag, so
            // the controller component has to be added before Initialize runs.
            controller = AddComponent<ProfileScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            // Top bar

            BackButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(BackButtonPath));
            BackButton.name = "BackButton";
            BackButton.OnClick.AddListener(Close);

            titleLabel = LabelFactory.Create(transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.EnableWordWrapping = false;
            titleLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            titleLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            titleLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;

            // Avatar

            AvatarView = UIRect.Create<AvatarView>(transform, null);
            AvatarView.AvatarCustomizationButtonClicked = controller.ShowAppearanceSettings;

            // Content

            ContentScrollView = ScrollViewFactory.Create(transform);
            ContentScrollView.name = "ContentScrollView";
            ContentScrollView.Horizontal = false;
            // Only the vertical scroll bar object is removed; vertical scrolling itself stays
            // enabled.
            Destroy(ContentScrollView.VerticalScrollBar.gameObject);

            // The My Activities button is created only when the app config allows an external
            // browser, so MyActivitiesButton stays null otherwise and LayoutChildren checks for
            // that.
            if (AppConfig.CanUseExternalBrowser)
            {
                MyActivitiesButton = ButtonFactory.Workouts.CreateBlack(
                    ContentScrollView.Content.transform,
                    I18n.Other.Get("profileMyActivities"),
                    Resources.Load<Sprite>(MyActivitiesButtonIconPath),
                    style: ButtonFactory.Workouts.ButtonStyle.Plain,
                    iconPosition: IconPosition.Right);
                MyActivitiesButton.name = "MyActivitiesButton";
                // The icon is drawn at half its native sprite size before the button measures its
                // preferred width.
                MyActivitiesButton.Image.Size = MyActivitiesButton.Image.NativeSize / 2.0f;
                MyActivitiesButton.SetPreferredWidth();
                MyActivitiesButton.GetAnalytics().Init("Profile_MyActivitiesButton", "ProfileScreen_MyActivitiesButton");
                MyActivitiesButton.OnClick.AddListener(OnMyActivitiesButtonClicked);
            }

            careerPointsInfoView = UIRect.Create<CareerPointsInfoView>(ContentScrollView.Content.transform, null);
            careerPointsInfoView.SetTitle(I18n.Other.Get("lifetimeExperience"));

            friendsInfoView = UIRect.Create<LabelInfoView>(ContentScrollView.Content.transform, "friendsInfoView");
            friendsInfoView.SetTitle(I18n.Other.Get("profileFriends"));
            // Starts hidden; while hidden it is skipped by CheckContentHeight and adds nothing to
            // the content height.
            friendsInfoView.Hidden = true;

            CareerView = UIRect.Create<CareerView>(ContentScrollView.Content.transform, null);
            CareerView.CareerDetailAction = controller.ShowCareerDetail;

            AchievementsView = UIRect.Create<AchievementsView>(ContentScrollView.Content.transform, null);
            AchievementsView.ShowAllButton.OnClick.AddListener(controller.ShowAchievementsDetail);
            SettingsView = UIRect.Create<SettingsView>(ContentScrollView.Content.transform);

            if (controller.PersonalRecordsFeatureFlag)
            {
                personalRecordsView = UIRect.Create<PersonalRecordsView>(ContentScrollView.Content.transform, "personalRecordsView");
                // The records view can change its own size after creation, so it asks the screen
                // to run LayoutChildren again and restack the views below it.
                personalRecordsView.NeedsLayoutChildrenInParent = () => NeedsLayoutChildren = true;
            }
        }

        public void SetUserName(string userName)
        {
            titleLabel.Text = userName;
            // The title size is recomputed in LayoutChildren, so a new name needs a layout pass.
            NeedsLayoutChildren = true;
        }

        public void SetCareerPoints(int points)
        {
            careerPointsInfoView.SetCareerPoints(points);
        }

        public async Task SetAvatar(UserAvatarSetup setup)
        {
            await AvatarView.SetupModel(setup);
        }

        public void SetCareer(
            CareerInfoData careerInfo,
            CareerLevelData currentLevel,
            CareerLevelData nextLevel,
            CareerMainLevelData currentMainLevel,
            CareerMainLevelData nextMainLevel,
            float careerProgress)
        {
            // The current level, current main level and career info are required; a missing one
            // shows the error view and leaves the career views untouched. nextLevel and
            // nextMainLevel may be null at the top of the career.
            if (careerInfo == null || currentLevel == null || currentMainLevel == null)
            {
                ShowErrorView();
                return;
            }

            // Any earlier error view is removed before the data is shown, which also restores
            // content visibility.
            HideErrorView();
            SetCareerPoints(careerInfo.CareerPointsOverall);

            CareerView.SetCurrentLevelImage(currentLevel.BadgeData.Url);
            CareerView.SetCurrentMainLevelImage(currentMainLevel.BadgeData.Url);
            CareerView.SetCurrentMainLevelName(currentMainLevel.Title.ToUpper());
            CareerView.SetCurrentMainLevelCareerPoints(currentMainLevel.CareerPoints());

            // -1 marks that there is no next level. For example, with a next level at 1500 points
            // and 1200 points overall, the view is told 300.
            var pointsToNextLevel = nextLevel != null ? nextLevel.CareerPoints - careerInfo.CareerPointsOverall : -1;
            CareerView.SetPointsToNextLevel(pointsToNextLevel);

            // Progress is drawn against the number of sublevels of the current main level.
            CareerView.SetCareerProgress(currentMainLevel.Sublevels.Count, careerProgress);

            if (nextMainLevel != null)
            {
                CareerView.SetNextMainLevelImage(nextMainLevel.BadgeData.Url);
                CareerView.SetNextMainLevelName(nextMainLevel.Title.ToUpper());
                CareerView.SetNextMainLevelCareerPoints(nextMainLevel.CareerPoints());
                CareerView.SetLastMainLevelMode(false);
            }
            else
            {
                // With no next main level the view switches to its last-main-level mode and the
                // next-level labels are not set.
                CareerView.SetLastMainLevelMode(true);
            }
        }

        public virtual void SetAchievements(List<ProfileScreenController.AchievementBadgeData> completedChallenges)
        {
            AchievementsView.DisplayBadges(completedChallenges);
        }

        public void SetFriends(int friends)
        {
            friendsInfoView.SetValue(friends.ToString());
        }

        public void SetError()
        {
            ShowErrorView();
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            // Content visibility depends on loadingIndicatorView, so it is recomputed after the
            // base class shows or hides the indicator.
            UpdateContentVisibility();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            UpdateContentVisibility();
        }

        protected async void OnMyActivitiesButtonClicked()
        {
            // The previous interactable state is kept so the button returns to it, not always to
            // true, after the redirect finishes.
            var interactable = MyActivitiesButton.Interactable;
            // Disabled during the await so repeated clicks cannot start more redirects.
            MyActivitiesButton.Interactable = false;
            ShowActivityIndicator();

            await controller.RedirectToMyActivities();

            // The screen may be destroyed while the redirect is awaited; touching the button or
            // indicator then is skipped.
            if (IsDestroyed())
            {
                return;
            }

            MyActivitiesButton.Interactable = interactable;
            HideActivityIndicator();
        }

        protected virtual void ShowErrorView()
        {
            // Only one error view exists at a time; a second call while it is shown does nothing.
            if (ErrorView != null)
            {
                return;
            }

            ErrorView = UIRect.Create<ErrorView>(transform, null);
            // The retry button removes the error view first, then asks the controller to load the
            // data again.
            ErrorView.SetButtonAction(() =>
            {
                HideErrorView();
                controller.RetryLoad();
            });
            ErrorView.TrimSize();

            UpdateContentVisibility();
            NeedsLayoutChildren = true;
        }

        protected virtual void HideErrorView()
        {
            if (ErrorView != null)
            {
                Destroy(ErrorView.gameObject);
                ErrorView = null;
            }

            UpdateContentVisibility();
            NeedsLayoutChildren = true;
        }

        private void UpdateContentVisibility()
        {
            // While loading, the back button and title are hidden as well; an error alone keeps
            // them visible so the screen can still be closed.
            var hideTopBarAndAvatar = loadingIndicatorView != null;
            BackButton.Hidden = hideTopBarAndAvatar;
            titleLabel.Hidden = hideTopBarAndAvatar;

            // Loading or an error both hide the avatar and the scrolling content.
            var hideContent = loadingIndicatorView != null || ErrorView != null;
            AvatarView.Hidden = hideContent;
            ContentScrollView.Hidden = hideContent;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var topBarHeight = 0.0f;
            if (topBar != null)
            {
                topBarHeight = topBar.Bottom;
            }

            var leftColumnReferenceWidth = FromReferenceWidth(LeftColumnReferenceWidth);
            var rightColumnReferenceWidth = FromReferenceWidth(RightColumnReferenceWidth);

            var contentHeight = 0.0f;
            // Tracks the lowest bottom edge of the visible views placed inside the scroll content,
            // which sets the scroll content height.
            void CheckContentHeight(UIRect rect)
            {
                if (rect != null && rect.Hidden == false)
                {
                    contentHeight = Mathf.Max(rect.Bottom, contentHeight);
                }
            }

            void LayoutAvatarView(float top)
            {
                AvatarView.Width = leftColumnReferenceWidth;
                // The avatar height follows its width by a fixed ratio.
                AvatarView.Height = AvatarView.Width / 0.7816092f;
                AvatarView.Left = 160.0f;
                AvatarView.Top = top + 208.0f;
            }

            // Starting each pass with the avatar back on the screen root makes the phone-mode test
            // measure the avatar against the screen, whatever the previous pass did.
            AvatarView.Parent = transform; // Avatar parent can change depending on phone / tablet
            LayoutAvatarView(topBarHeight);
            // Phone mode is chosen when the avatar, placed below the top bar, would end less than
            // 24 units above the bottom of the screen.
            var phoneMode = Height < AvatarView.Bottom + 24.0f;

            ContentScrollView.Height = Height - topBarHeight;
            ContentScrollView.Top = topBarHeight;

            if (phoneMode)
            {
                ContentScrollView.Width = Width;
                ContentScrollView.Left = 0.0f;

                // In phone mode the back button, title and avatar move into the scroll content and
                // scroll with it.
                BackButton.Parent = ContentScrollView.Content.transform;
                titleLabel.Parent = ContentScrollView.Content.transform;
                AvatarView.Parent = ContentScrollView.Content.transform;

                // Positions inside the scroll content start at 0, so the top bar offset is dropped
                // for the rest of the pass.
                topBarHeight = 0.0f; // No top bar
            }
            else
            {
                // In tablet mode the scroll view covers only the right column plus a 160 margin
                // and is anchored to the right edge.
                ContentScrollView.Width = rightColumnReferenceWidth + 160.0f;
                ContentScrollView.Right = Width;

                BackButton.Parent = transform;
                titleLabel.Parent = transform;
                AvatarView.Parent = transform;
            }

            // In tablet mode this is 0, because the scroll view width is the column width plus
            // 160; in phone mode it places the column 160 units from the right edge of the
            // full-width scroll view.
            var rightColumnLeft = ContentScrollView.Width - rightColumnReferenceWidth - 160.0f;

            var topBarCenterY = topBarHeight + 120.0f;
            BackButton.CenterX = 80.0f;
            BackButton.CenterY = topBarCenterY;

            titleLabel.TrimSize();
            titleLabel.Width = leftColumnReferenceWidth;
            titleLabel.Left = 160.0f;
            titleLabel.CenterY = topBarCenterY;

            // Laid out again because topBarHeight may now be 0 and the avatar may have a new
            // parent.
            LayoutAvatarView(topBarHeight);

            // The avatar counts toward the content height only in phone mode, when it sits inside
            // the scroll content.
            if (phoneMode)
            {
                CheckContentHeight(AvatarView);
            }

            if (MyActivitiesButton != null)
            {
                MyActivitiesButton.Right = ContentScrollView.Width - 160.0f;
                // The button lives in the scroll content, so the top bar offset is subtracted; in
                // both modes this gives a center 120 units below the content top.
                MyActivitiesButton.CenterY = topBarCenterY - topBarHeight;
                CheckContentHeight(MyActivitiesButton);
            }

            // Subtracting the top bar offset aligns the first info view with the avatar top, 208
            // units into the content in both modes.
            careerPointsInfoView.Top = AvatarView.Top - topBarHeight;
            careerPointsInfoView.Left = rightColumnLeft;
            CheckContentHeight(careerPointsInfoView);

            friendsInfoView.Left = careerPointsInfoView.Right + 24.0f;
            friendsInfoView.Top = careerPointsInfoView.Top;
            CheckContentHeight(friendsInfoView);

            CareerView.Width = rightColumnReferenceWidth;
            CareerView.Left = rightColumnLeft;
            CareerView.Top = careerPointsInfoView.Bottom + 48.0f;
            CheckContentHeight(CareerView);

            AchievementsView.Width = rightColumnReferenceWidth;
            AchievementsView.Left = rightColumnLeft;
            AchievementsView.Top = CareerView.Bottom + 48.0f;
            CheckContentHeight(AchievementsView);

            if (personalRecordsView != null)
            {
                personalRecordsView.Width = rightColumnReferenceWidth;
                personalRecordsView.Left = rightColumnLeft;
                personalRecordsView.Top = AchievementsView.Bottom;
                // The 80 gap above the records view is added only when it has height, so an empty
                // records view leaves no extra space.
                if (personalRecordsView.Height > 0.0f)
                {
                    personalRecordsView.Top += 80.0f;
                }
                CheckContentHeight(personalRecordsView);
            }

            SettingsView.Width = rightColumnReferenceWidth;
            SettingsView.Left = rightColumnLeft;
            // Settings goes 80 below the last view above it, the records view when it exists,
            // otherwise the achievements view.
            SettingsView.Top = (personalRecordsView == null ? AchievementsView.Bottom : personalRecordsView.Bottom) + 80f;
            CheckContentHeight(SettingsView);

            // 80 units of padding are left below the lowest visible view.
            ContentScrollView.Content.Height = contentHeight + 80.0f;

            if (ErrorView != null)
            {
                // The error view is centered on the whole screen, not on the scroll content.
                ErrorView.Center = Size / 2.0f;
            }
        }
    }
}
