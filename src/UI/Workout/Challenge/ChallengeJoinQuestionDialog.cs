/*
 * Shows a dialog that offers to join a challenge together with a workout. It displays the
 * challenge logo, title, task count and career points next to a small workout card. Set fills
 * these views and wires the main button, right button and timeout actions to the caller's
 * callbacks. Each choice also sends an A/B testing analytics event tagged with the group. The two
 * layout overrides place the challenge info block and the workout card in opposite vertical order.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Workout;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dialog.Challenge;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Workout.SelectWorkout;
using UnityEngine;

namespace Sydenor.UI.Workout.Challenge
{
    public class ChallengeJoinQuestionDialog : ChallengeJoinQuestionDialogBase
    {
        private WorkoutCardSmall workoutView;
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateYellow(parent, I18n.Workout.Get("joinChallengeAndWorkoutButton"));
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The card is parented to challengeDetailBackgroundView, and the layout overrides
            // position it inside that view.
            workoutView = UIRect.Create<WorkoutCardSmall>(challengeDetailBackgroundView.transform);
            workoutView.name = "workoutView";
            workoutView.Size = new Vector2(540, 188);
        }

        public void Set(ChallengeItem challenge, WorkoutData workout, Action joinAction, Action skipAction, string abTestingGroup)
        {
            this.abTestingGroup = abTestingGroup;
            
            workoutView.Set(workout);
            
            challengeLogo.Url = challenge.LogoUrl;
            challengeTitleLabel.Text = challenge.Title;
            // The task label always starts at task 1. For example, a challenge with 3 segments
            // reads as task 1 of 3 through the localized format.
            challengeTaskLabel.Text = string.Format(I18n.Dashboard.Get("joinChallengeDialogTaskXofY"), 1,
                challenge.ChallengeSegments.Count);
            // Zero points hides the view, but it is still set.
            careerPointsView.Hidden = challenge.CareerPoints == 0;
            careerPointsView.Set(challenge.CareerPoints);

            // Errors from joinAction are logged as warnings and not rethrown. skipAction therefore
            // runs after every join click, whether the join succeeded or not.
            MainButtonClickAction = () =>
            {
                try
                {
                    analyticEventManager.SendAbTestingAnalyticsAsync(abTestingGroup, "join_challenge_dialog_join_clicked").AsyncCall();
                    joinAction();
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Yes action failed");
                }
                skipAction();
            };
            
            // Timeout handling is wired only when the right button is a TimeoutButton. Its timed
            // action hides the dialog itself before skipping.
            TimeoutButton rightButton = RightButton as TimeoutButton;
            if (rightButton != null)
            {
                rightButton.TimedAction = () =>
                {
                    analyticEventManager.SendAbTestingAnalyticsAsync(abTestingGroup, "join_challenge_dialog_skip_timeouted").AsyncCall();
                    Hide();
                    skipAction();
                };
            }
            RightButtonClickAction = () =>
            {
                analyticEventManager.SendAbTestingAnalyticsAsync(abTestingGroup, "join_challenge_dialog_skip_clicked").AsyncCall();
                skipAction();
            };
            
            // Requests a new layout, since the content of the views changed.
            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChallengeInfoTop()
        {
            challengeInfoRect.Position = new Vector2(30, 34);
            workoutView.Position = new Vector2(30, challengeInfoRect.Bottom + 24);
        }

        protected override void LayoutChallengeViewTop()
        {
            workoutView.Position = new Vector2(30, 34);
            challengeInfoRect.Position = new Vector2(30, workoutView.Bottom + 24);
        }
    }
}
