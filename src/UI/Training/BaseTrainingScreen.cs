/*
 * Acts as the base for training screens. Awake creates the screen's controller through
 * CreateController. Initialize builds the menu button, the optional career points and level-up
 * views through abstract factory methods, then the notification view, whose controller is handed
 * to the screen's controller. Menu clicks go to the controller's ShowMenu, and LayoutChildren
 * places the button and centers the level-up view.
 */
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Common;
using Sydenor.UI.Career;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Training.Notifications;
using Sydenor.UI.Workout.Career;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public abstract class BaseTrainingScreen : BaseScreen
    {
        /// <summary>
        /// Width and height given to the level-up view, which is square.
        /// </summary>
        private const int LevelUpViewSize = 800;

        protected BaseTrainingScreenController controller;
        protected abstract BaseTrainingScreenController CreateController();

        // buttons
        protected UIButton menuButton;

        // statistics
        protected BaseTrainingCareerPointsView careerPointsView;
        protected LevelUpRenderedTextureModelAnimatorView levelUpView;

        protected TrainingNotificationView notificationView;


        public BaseTrainingScreenController Controller => controller;
        public bool IsNotificationVisible => notificationView.IsNotificationShown;

        protected override void Awake()
        {
            base.Awake();

            // The controller is created in Awake because Initialize wires the menu button and the
            // notification controller to it.
            controller = CreateController();
        }

        protected override void Start()
        {
            base.Start();

            if (levelUpView != null)
            {
                // Moving the view to the last sibling makes Unity UI draw it above the views
                // created before it.
                levelUpView.SetAsLastSibling();
            }

            // This local is the parent UIController, not the screen's controller field.
            UIController controller = GetComponentInParent<UIController>();
            if (controller != null)
            {
                controller.HideUpdaterFlashMessage();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            KeepActive = true;

            menuButton = CreateMenuButton();
            menuButton.OnClick.AddListener(Controller.ShowMenu);

            careerPointsView = CreateCareerPointsView();
            // Factories may return null; SetCareerPoints, PlayLevelUpAnimation and LayoutChildren
            // all check for that.
            if (careerPointsView != null)
            {
                careerPointsView.name = "careerPointsView";
                careerPointsView.AllowsIconAutoRotation = true;
            }

            levelUpView = CreateLevelUpView();
            if (levelUpView != null)
            {
                levelUpView.name = "levelUpView";
                levelUpView.Size = new Vector2(LevelUpViewSize, LevelUpViewSize);
            }

            notificationView = Create<TrainingNotificationView>(transform, "notificationView");
            // LayoutNotificationView is called each time a notification is shown; it is empty by
            // default.
            notificationView.NotificationShowed = LayoutNotificationView;

            controller.NotificationController = notificationView.Controller;
            
            this.AddComponent<MouseCursorScript>();
        }
        
        protected abstract UIButton CreateMenuButton();

        protected abstract BaseTrainingCareerPointsView CreateCareerPointsView();
        protected abstract LevelUpRenderedTextureModelAnimatorView CreateLevelUpView();

        public void SetCareerPoints(int points, float levelProgress, Color currentLevelColor)
        {
            if (careerPointsView != null)
            {
                careerPointsView.SetProgress(points, levelProgress, currentLevelColor);
            }
        }

        /// <summary>
        /// Reports a duration of 0 when there is no level-up view, so callers need not wait.
        /// </summary>
        public void PlayLevelUpAnimation(int id, out float animationDuration)
        {
            if (levelUpView != null)
            {
                // The view is moved to the top again before playing, so views added since Start do
                // not cover it.
                levelUpView.SetAsLastSibling();
                levelUpView.PlayAnimation(id);
                animationDuration = levelUpView.GetCurrentAnimationLength();
            }
            else
            {
                animationDuration = 0f;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            menuButton.Layout(1.0f, 0, 1.0f, 0, 0, 10, 10, 0);

            if (levelUpView != null)
            {
                levelUpView.Center = Size / 2;
            }
        }

        /// <summary>
        /// An empty hook that subclasses override to place the notification view when it appears.
        /// </summary>
        protected virtual void LayoutNotificationView()
        {
        }
    }
}
