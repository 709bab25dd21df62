/*
 * Dialog that asks the user to join a challenge, with a route preview added to the base dialog's
 * challenge info. Set fills in the route, logo, title, task text and career points. It also wires
 * the join, skip and timeout actions so each one sends an A/B testing analytics event tagged with
 * the given group. The two layout overrides stack the route view and the info block 24 units
 * apart, in opposite orders. Initialize must run before Set because it creates routeView.
 */
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Dialog.Challenge;
using Sydenor.UI.Training.Dialog;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengeJoinQuestionDialog : ChallengeJoinQuestionDialogBase
    {
        private RouteViewBase routeView;

        protected override void Initialize()
        {
            base.Initialize();

            routeView = UIRect.Create<RouteViewBase>(challengeDetailBackgroundView.transform);
            routeView.name = nameof(routeView);
            routeView.Size = new Vector2(540, 188);
        }

        public void Set(Backend.Challenge.Models.ChallengeItem challenge, Backend.Route.Info.RouteInfoData route, float routeProgress, PeldaRia.Utils.Units.UnitSystem unitSystem,
            Action joinAction, Action skipAction, string abTestingGroup)
        {
            this.abTestingGroup = abTestingGroup;

            routeView.Set(route, routeProgress, unitSystem);
            challengeLogo.Url = challenge.LogoUrl;
            challengeTitleLabel.Text = challenge.Title;
            // Task text always shows task 1; for a challenge with 4 segments the localized format
            // receives 1 and 4.
            challengeTaskLabel.Text = string.Format(I18n.Dashboard.Get("joinChallengeDialogTaskXofY"), 1, challenge.ChallengeSegments.Count);

            // The value is set even when the view is hidden for zero points.
            careerPointsView.Hidden = challenge.CareerPoints == 0;
            careerPointsView.Set(challenge.CareerPoints);

            // The analytics call is started without waiting for it. If joinAction throws, the
            // error is logged as a warning, and skipAction runs after both success and failure.
            MainButtonClickAction = () =>
            {
                try
                {
                    analyticEventManager.SendAbTestingAnalyticsAsync(abTestingGroup, "join_challenge_dialog_join_clicked").AsyncCall();
                    joinAction();
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Yes action failed");
                }
                skipAction();
            };

            // The timeout action is set only when the right button is a TimeoutButton. It hides
            // the dialog itself before it skips.
            if (RightButton is TimeoutButton timeoutButton)
                timeoutButton.TimedAction = () =>
                {
                    analyticEventManager.SendAbTestingAnalyticsAsync(abTestingGroup, "join_challenge_dialog_skip_timeouted").AsyncCall();
                    Hide();
                    skipAction();
                };
            
            // Unlike the timeout path, this action does not call Hide itself.
            RightButtonClickAction = () =>
            {
                analyticEventManager.SendAbTestingAnalyticsAsync(abTestingGroup, "join_challenge_dialog_skip_clicked").AsyncCall();
                skipAction();
            };

            // The text and career point visibility have changed, so layout runs again.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChallengeInfoTop()
        {
            challengeInfoRect.Position = new Vector2(30, 34);
            // Places the 188-high route view 24 units below the info block.
            routeView.Position = new Vector2(30, challengeInfoRect.Bottom + 24);
        }

        protected override void LayoutChallengeViewTop()
        {
            routeView.Position = new Vector2(30, 34);
            // Reverse order: the info block sits 24 units below the route view.
            challengeInfoRect.Position = new Vector2(30, routeView.Bottom + 24);
        }
    }
}
