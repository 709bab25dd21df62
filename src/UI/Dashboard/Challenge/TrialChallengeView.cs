/*
 * Shows the trial challenge on the dashboard: the current task's image sits in the centre, with
 * the previous and next task badges on either side behind arrows. Start and detail buttons act on
 * the current task. The view reads all task state from a TrialChallengeViewController on the same
 * object, so Set must be called on that controller before UpdateView. The buttons stay hidden
 * until UpdateView receives a trial item with tasks, and each layout pass shows or hides them.
 */
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class TrialChallengeView : TrialChallengeViewBase
    {
        private const string NextChallengeArrowPath = "Images/Icons/arrow_next";
        private const string PlaceholderIconPath = "Images/Icons/tpch_placeholder";

        private UICachedImageView previousChallengeImage;
        private UIImage previousChallengeArrowImage;
        private UICachedImageView nextChallengeImage;
        private UIImage nextChallengeArrowImage;

        private bool correctlySet;

        protected override void Initialize()
        {
            base.Initialize();

            // Needed before the button listeners below, which are bound to this controller
            // instance's methods.
            Controller = GetComponent<TrialChallengeViewController>();

            // Hides the base challenge elements this layout does not use.
            ProgressInfoLabel.Hidden = true;
            CareerPointsImage.Hidden = true;
            CareerPointsLabel.Hidden = true;
            ChallengeProgressLabel.Hidden = true;
            NextRideButton.Hidden = true;
            NextRideButton.OnClick.RemoveAllListeners();

            TimeInfoLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;

            LogoImage.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);

            previousChallengeArrowImage = UIRect.Create<UIImage>(transform);
            previousChallengeArrowImage.name = nameof(previousChallengeArrowImage);
            previousChallengeArrowImage.Sprite = Resources.Load<Sprite>(NextChallengeArrowPath);
            previousChallengeArrowImage.Size = new(16, 16);

            nextChallengeArrowImage = UIRect.Create<UIImage>(transform);
            nextChallengeArrowImage.name = nameof(nextChallengeArrowImage);
            nextChallengeArrowImage.Sprite = Resources.Load<Sprite>(NextChallengeArrowPath);
            nextChallengeArrowImage.Size = new(16, 16);

            previousChallengeImage = UIRect.Create<UICachedImageView>(transform);
            previousChallengeImage.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);
            previousChallengeImage.name = nameof(previousChallengeImage);
            previousChallengeImage.Size = new(56, 56);

            nextChallengeImage = UIRect.Create<UICachedImageView>(transform);
            nextChallengeImage.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);
            nextChallengeImage.name = nameof(nextChallengeImage);
            nextChallengeImage.Size = new(56, 56);

            JoinButton.Text = I18n.Dashboard.Get("startRide");
            JoinButton.BackgroundColor = Colors.Workouts.Jonquil;
            JoinButton.Label.Color = Colors.Black;
            JoinButton.OnClick.RemoveAllListeners();
            JoinButton.OnClick.AddListener(Controller.CurrentTaskStart);
            JoinButton.Hidden = true;

            DetailButton.OnClick.RemoveAllListeners();
            DetailButton.OnClick.AddListener(Controller.CurrentTaskDetailOpen);
            // The content is given as a delegate, not a value, because no task exists yet at
            // Initialize.
            DetailButton.GetAnalytics().Init("TrialChallenge_ShowDetail", "TrialChallengeView_DetailButton")
                .WithContent(() => GetCurrentContent()); 
            DetailButton.Hidden = true;
        }

        public override void UpdateView(Backend.Challenge.Models.ChallengeItem challenge)
        {
            TitleLabel.Text = I18n.Dashboard.Get("welcomeChallenge");

            var remainingDays = Controller.TrialRemainingDays;
            // Only values above 1 use the plural key, so 1 and 0 both use the singular one.
            TimeInfoLabel.Text = I18n.Dashboard.Get(remainingDays > 1 ? "challengesDaysLeft" : "challengesDayLeft", remainingDays);

            // Requests a layout pass, which repositions the labels and applies button visibility
            // from correctlySet.
            NeedsLayoutChildren = true;

            // On this early return, correctlySet is not touched, so the buttons keep their
            // previous visibility state.
            if (challenge is not TrialChallengeItem item ||
                item.Tasks == null)
                return;

            correctlySet = true;

            // Reads the controller's current task rather than the item passed in.
            LogoImage.Url = Controller.CurrentTask.ImageUrl;

            // Adds 32 to each label's trimmed width, 16 of padding per side.
            DetailButton.Width = DetailButton.Label.GetTrimmedSize().x + 32;
            JoinButton.Width = JoinButton.Label.GetTrimmedSize().x + 32;

            SetNotCurrentTasksView(Controller.PreviousTask, previousChallengeImage, previousChallengeArrowImage);
            SetNotCurrentTasksView(Controller.NextTask, nextChallengeImage, nextChallengeArrowImage);
        }

        /// <summary>
        /// A missing neighbour (first or last task) hides both its badge and its arrow.
        /// </summary>
        private void SetNotCurrentTasksView(TrialChallengeTaskItem task, UICachedImageView badge, UIImage arrow)
        {
            if (task != null)
            {
                badge.Url = task.ImageUrl;
                badge.Hidden = false;
                arrow.Hidden = false;
                return;
            }

            badge.Hidden = true;
            arrow.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            DetailButton.CenterY = JoinButton.CenterY;

            LogoImage.CenterY = CenterY;
            LogoImage.CenterX = CenterX;

            previousChallengeArrowImage.CenterY = CenterY;
            // From the centred logo outward: 20 units of gap, the arrow, another 20, then the
            // badge, mirrored on each side.
            previousChallengeArrowImage.Right = LogoImage.Left - 20;
            previousChallengeImage.CenterY = CenterY;
            previousChallengeImage.Right = previousChallengeArrowImage.Left - 20;

            nextChallengeArrowImage.CenterY = CenterY;
            nextChallengeArrowImage.Left = LogoImage.Right + 20;
            nextChallengeImage.CenterY = CenterY;
            nextChallengeImage.Left = nextChallengeArrowImage.Right + 20;

            TitleLabel.TrimSize();
            TitleLabel.CenterX = CenterX;
            TitleLabel.Top = 20;

            // Centres the time label in the gap between the two buttons, trimmed 10 narrower than
            // the gap. For example, Detail.Right 200 and Join.Left 400 give a gap of 200, a width
            // of 190 and CenterX 300.
            var spaceBetween = JoinButton.Left - DetailButton.Right;
            TimeInfoLabel.TrimSize(spaceBetween - 10);
            TimeInfoLabel.CenterX = DetailButton.Right + spaceBetween / 2;
            TimeInfoLabel.CenterY = JoinButton.CenterY;

            // Visibility is applied during layout, so it takes effect on the pass UpdateView
            // requests.
            JoinButton.Hidden = !correctlySet;
            DetailButton.Hidden = !correctlySet;
        }

        private object GetCurrentContent()
        {
            return Controller.CurrentTask.DetailUrl;
        }
    }

    public abstract class TrialChallengeViewBase : ChallengeView
    {
        public TrialChallengeViewController Controller { get; protected set; }
    }
}
