/*
 * Builds the workout top bar: sensor readouts on the left, breadcrumb navigation in the middle,
 * and a buy button, coin balance, career badge with level number and user avatar button packed in
 * from the right edge. The TopBarViewController added in Awake feeds the bar user, coin and career
 * data. The SubscriptionController added in Initialize drives the buy button and sends progress
 * labels through ProgressBarAction to a waiting indicator here and to the top workout screen. A
 * 1-unit activity line runs along the bottom, and UpdateNavigation links the bar's buttons into a
 * UINavigation graph.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using Sydenor.Backend.Http;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Factories;
using Sydenor.UI.Subscription;
using Sydenor.UI.UserProfile;
using Sydenor.UI.Common;
using Caliburn.Micro;
using Sydenor.UI.Common.Navigation;
using UnityEngine;
using Sydenor.UI.RemoteAnalytics;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class TopBarView : UIView
    {
        #region Public

        public const int DefaultHeight = 96;

        #endregion

        #region Private

        private SensorsView sensorsView;
        private BreadcrumbNavigationView breadCrumbNavigationView;

        private UIButton buyButton;
        private UIButton userButton;
        private UICachedRawImageView careerLevelImage;
        private UILabel careerLevelLabel;
        private CoinsView coinsView;
        private TopBarActivityIndicatorView activityIndicatorView;

        private TopBarViewController controller;
        private string avatarUrl;
        private SubscriptionController subscriptionController;
        private UIWaitingIndicatorView startIndicator;

        #endregion

        #region Initialization

        protected override void Awake()
        {
            base.Awake();

            // Initialize reads this controller when it wires the user button, so the controller
            // must be set before Initialize runs. The MediaCache handler is removed again in
            // OnDestroy so that it stops calling into a destroyed view.
            controller = this.AddComponent<TopBarViewController>();
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void Initialize()
        {
            base.Initialize();

            Height = DefaultHeight;
            BackgroundColor = Colors.Workouts.TopBarBackground;

            breadCrumbNavigationView = Create<BreadcrumbNavigationView>(transform);

            sensorsView = Create<SensorsView>(transform);

            buyButton = ButtonFactory.Workouts.CreateJonquil(transform, I18n.Workout.Get("buy"), null, ButtonSize.Small,
                ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);

            buyButton.Hidden = true;
            buyButton.name = "buyButton";

            coinsView = Create<CoinsView>(transform);
            coinsView.name = "coinsView";
            coinsView.SetIconLocation(PointsViewBase.IconLocation.Left);
            coinsView.SetStyle(PointsViewBase.StyleType.Normal);

            careerLevelImage = Create<UICachedRawImageView>(transform);
            careerLevelImage.name = "careerLevelImage";
            careerLevelImage.Size = new Vector2(40, 40);
            // Runs again whenever the image finishes loading, and the call just below starts it in
            // the not-loaded look.
            careerLevelImage.Loaded = UpdateCareerLevelImageColor;
                
            UpdateCareerLevelImageColor();


            careerLevelLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
            careerLevelLabel.name = "careerLevelLabel";
            careerLevelLabel.Color = Colors.Workouts.White;

            userButton = Create<UIButton>(transform, "userButton");
            userButton.BackgroundColor = Colors.Clear;
            userButton.MinWidth = 44;
            userButton.LeftInset = 0;
            userButton.RightInset = 0;
            userButton.Space = 16;
            userButton.Label.Color = Colors.Workouts.White;
            userButton.Label.Font = Fonts.Workouts.Roboto700;
            userButton.Label.FontSize = 20;
            userButton.Size = new Vector2(40, 40);
            userButton.SetCornerRadius(userButton.Size.x * 0.5f);
            userButton.OnClick.AddListener(controller.ShowUserProfileScreen);
            userButton.AddComponent<MouseOverPointer>();
            
            activityIndicatorView = Create<TopBarActivityIndicatorView>(transform);
            activityIndicatorView.Height = 1;

            subscriptionController = this.AddComponent<SubscriptionController>();
            subscriptionController.SubscriptionButton = buyButton;
            // A non-null label shows progress both here and, when the top screen is a
            // BaseWorkoutScreen, on that screen's loading indicator. A null label hides both.
            subscriptionController.ProgressBarAction = (label) =>
            {
                var workoutScreen = controller.ScreensController.Top as BaseWorkoutScreen;
                if (label != null)
                {
                    ShowWaitingIndicator(label);
                    if (workoutScreen != null)
                        workoutScreen.ShowLoadingIndicator(label);
                }
                else
                {
                    HideWaitingIndicator();
                    if (workoutScreen != null)
                        workoutScreen.HideLoadingIndicator();
                }
            };

            
            startIndicator = Create<UIWaitingIndicatorView>(transform);
            startIndicator.SetTarget(this);
            
            
            // The subscription state arrives asynchronously, so the relayout is skipped if the
            // view was destroyed in the meantime.
            subscriptionController.SetSubscriptionAsync().AsyncCall(onComplete: () =>
            {
                if (!IsDestroyed())
                    NeedsLayoutChildren = true;
            }, caller: nameof(Initialize));
        }

        protected override void Start()
        {
            base.Start();

            buyButton
                .GetAnalytics()
                .Init(SubscriptionButtonGaInteractionId(), "TopBar_SubscriptionButton");
        }

        private UIScreen ParentScreen()
        {
            return controller.ScreensController.Top;
        }

        #endregion

        #region Destruction

        protected override void OnDestroy()
        {
            base.OnDestroy();

            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
        }

        #endregion

        #region Methods

        public void Refresh()
        {
            subscriptionController.SetSubscriptionAsync().AsyncCall(onComplete: () =>
            {
                if (!IsDestroyed())
                    NeedsLayoutChildren = true;
            }, caller: nameof(Refresh));
            // Refresh also re-reads career data through the controller, which calls SetCareer.
            controller.UpdateCareer();
        }

        public void ShowManageSubscriptionOptions()
        {
            subscriptionController.ShowManageSubscriptionOptions();
        }

        public void ShowActivityIndicator()
        {
            activityIndicatorView.StartActivity();
        }

        public void HideActivityIndicator()
        {
            activityIndicatorView.StopActivity();
        }

        public void SetUser(string avatarUrl, int coinsAmount)
        {
            this.avatarUrl = avatarUrl;
            // The URL is kept so that a later MediaCache refresh of the same avatar can replace
            // the icon.
            var avatarPic = MediaCache.Get(avatarUrl);
            UpdateUserAvatar(avatarPic);
            coinsView.Set(coinsAmount);
            NeedsLayoutChildren = true;
        }

        public void UpdateCoins(int newCoinsAmount)
        {
            coinsView.AnimateChange(newCoinsAmount);
        }
        
        public void SetCareer(string imageUrl, int level)
        {
            careerLevelImage.Url = imageUrl;
            UpdateCareerLevelImageColor();
            careerLevelLabel.Text = level.ToString();
            
            // The controller passes -1 when there is no current career level and a null URL when
            // there is no badge, and either one hides both badge parts.
            var noData = imageUrl == null || level == -1;
            careerLevelImage.Hidden = noData;
            careerLevelLabel.Hidden = noData;
            
            NeedsLayoutChildren = true;
        }

        #endregion

        #region LayoutChildren

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sensorsView.SetPrefferedWidth();
            sensorsView.Height = Height;
            sensorsView.Position = Vector2.zero;

            // Items are packed leftward from 32 units inside the right edge with 16 units between
            // them, and the career label sits directly against its image.
            var rightPos = Width - 32;

            // Without an avatar icon the image collapses to zero size, so the button's preferred
            // width leaves no room for it.
            userButton.Image.Size = userButton.Icon != null ? new Vector2(40, 40) : new Vector2(0, 0);
            userButton.SetPreferredWidth();
            userButton.CenterY = Height / 2;
            userButton.Right = rightPos;
            rightPos = userButton.Left - 16;
            
            if (!careerLevelLabel.Hidden || !careerLevelImage.Hidden)
            {
                careerLevelLabel.TrimSize();
                careerLevelLabel.CenterY = userButton.CenterY;
                careerLevelLabel.Right = rightPos;

                careerLevelImage.CenterY = userButton.CenterY;
                careerLevelImage.Right = careerLevelLabel.Left;
                
                rightPos = careerLevelImage.Left - 16;
            }

            coinsView.TrimSize();
            coinsView.CenterY = careerLevelImage.CenterY;
            coinsView.Right = rightPos;
            rightPos = coinsView.Left - 16;

            buyButton.SetPreferredWidth();
            buyButton.CenterY = careerLevelImage.CenterY;
            buyButton.Right = rightPos;

            var leftIndent = sensorsView.Right + 16;
            var rightIndent = Width - (buyButton.Hidden ? coinsView.Left : buyButton.Left) + 16;
            // The larger indent keeps the centered breadcrumb clear of both sides. With Width
            // 1920, sensors ending at 300 and a hidden buy button, coins starting at 1500 give
            // indents of 316 and 436, so the breadcrumb is 1048 wide and spans 436 to 1484.
            breadCrumbNavigationView.Width = Width - 2 * Mathf.Max(leftIndent, rightIndent);
            breadCrumbNavigationView.Height = Height;
            breadCrumbNavigationView.Top = 0;
            breadCrumbNavigationView.CenterX = Width / 2;
            
            
            activityIndicatorView.Width = Width;
            activityIndicatorView.Left = 0;
            activityIndicatorView.Bottom = Height;
        }

        private void UpdateUserAvatar(byte[] data)
        {
            userButton.Icon = UIUtils.CreateSprite(data, Vector4.zero);

            NeedsLayoutChildren = true;
        }

        private void UpdateCareerLevelImageColor()
        {
            // A badge that has not loaded has its texture cleared and is tinted with the bar's own
            // background, so it blends into the bar.
            if (careerLevelImage.IsLoaded)
            {
                careerLevelImage.Color = Color.white;
                return;
            }
            careerLevelImage.Texture = null;
            careerLevelImage.Color = BackgroundColor;
        }

        #endregion

        #region MessageRecievers

        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            if (e.Url == avatarUrl)
                UpdateUserAvatar(e.Data);
        }

        #endregion
        
        
        public void ShowWaitingIndicator(string progressLabel)
        {
            // Only updates the label, with progress reset to 0.
            startIndicator.SetLabel(progressLabel, 0f);
        }
        public virtual void ShowWaitingIndicator(UnityEngine.Events.UnityAction cancelAction)
        {
            startIndicator.Show(cancelAction);
            // Focusing the cancel button lets keyboard or gamepad input act on it at once, and
            // moving the indicator last draws it above the rest of the bar.
            startIndicator.cancelButton.ButtonComponent.Select();
            startIndicator.SetAsLastSibling();
        }

        public virtual void HideWaitingIndicator()
        {
            startIndicator.Hide();
        }
        
        
        /// <param name="navigation">UINavigation management object</param>
        /// <param name="surrounding">Do not change if null</param>
        /// <returns><b>bool</b> if controls are handed to any of subscriptionController buttons</returns>
        public (Node, Node, Node, bool) UpdateNavigation(UINavigation navigation, (Node top, Node right, Node bottom, Node left)? surrounding = null)
        {
            // When the subscription dialog takes over navigation, the bar adds no nodes of its own
            // and reports true.
            if (subscriptionController.UpdateDialogNavigation(navigation)) return (null, null, null, true);
            
            // A hidden or missing buy button adds no node, so the later links fall through to the
            // next choice via ??.
            Node buy = buyButton != null && buyButton.Active ? 
                navigation.Add(buyButton.ButtonComponent) : null;

            // Without surroundings, only the buy node is returned, in all three positions, and it
            // may be null.
            if (surrounding is null) return (buy, buy, buy, false);
            
            var sens = sensorsView.Navigation(navigation);

            var user = navigation.Add(userButton.ButtonComponent);

            var breadcumbs = breadCrumbNavigationView.Navigation(navigation, 
                new Node.NavBox(surrounding?.left, buy ?? user, surrounding?.right, sens));
            
            
            // Left and right moves form a loop: sensors, then the breadcrumb when it has nodes,
            // then buy when present, then user, and from user back to sensors.
            sens
                .Right(breadcumbs.Left ?? buy ?? user)
                .Left(user)
                .Down(surrounding?.top)
                .Up(surrounding?.left);
            buy?
                .Right(user)
                .Left(breadcumbs.Right ?? sens)
                .Down(surrounding?.bottom)
                .Up(surrounding?.left);
            user
                .Right(sens)
                .Left(buy ?? breadcumbs.Right ?? sens)
                .Down(surrounding?.bottom)
                .Up(surrounding?.left);

            // Callers get the sensors node, the breadcrumb's bottom node and the user node as
            // entry points, plus false.
            return (sens, breadcumbs.Bottom, user, false);
        }

        private string SubscriptionButtonGaInteractionId()
        {
            // Every occurrence of the listed words is removed from the top screen's name, so a
            // screen named WorkoutScreenDesktop yields Workout_SubscriptionButton.
            return System.Text.RegularExpressions.Regex.Replace(ParentScreen().name, "Desktop|Mobile|AppleTv|Screen|Base","") + "_SubscriptionButton";
        }
    }
}
