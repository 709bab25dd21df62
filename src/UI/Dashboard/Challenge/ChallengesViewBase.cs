/*
 * Abstract base for dashboard challenge lists: subclasses render the challenges and a trial
 * challenge, and toggle a waiting indicator for each challenge. ShowNextRide gets a challenge and
 * its routes from the controller and opens a NextRideDialog in the DialogsView of the enclosing
 * screen. While the dialog is open, closing the overlay is blocked until the user picks a route, a
 * workout or the main button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dialog.Challenge;
using Sydenor.UI.Localizations;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Challenge
{
    public abstract class ChallengesViewBase : UIView
    {
        public Action DataChanged;

        public Action<TrialChallengeTaskItem> StartTrialChallenge;
        
        public Action<string> DetailTrialChallenge;

        protected UIWaitingIndicatorView waitingIndicator;

        public ChallengesViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<ChallengesViewController>();
        }

        public abstract void UpdateView(IEnumerable<ChallengeItem> challenges, TrialChallengeItem trialChallenge = null);

        public abstract void SetWaitingIndicator(bool waiting, int challengeId);

        /// <summary>
        /// Shows the waiting indicator for this challenge while the fetch runs, clears it on both
        /// success and failure, and returns without a dialog when there is nothing to show or no
        /// place to show it.
        /// </summary>
        public async Task ShowNextRide(int challengeId)
        {
            SetWaitingIndicator(true, challengeId);

            // The task is kept in a variable so Result can be read after the await. A failed fetch
            // clears the indicator, unless the view was destroyed meanwhile, and is then rethrown
            // to the caller.
            var fetchTask = Controller.GetChallengeWithRoutes(challengeId);
            try
            {
                await fetchTask;
            }
            catch
            {
                if (!IsDestroyed())
                    SetWaitingIndicator(false, challengeId);
                throw;
            }

            // Result does not block here, because the task has already completed.
            var (challenge, routes) = fetchTask.Result;

            // The view can be destroyed during the await; returning here avoids touching destroyed
            // UI.
            if (IsDestroyed())
                return;

            SetWaitingIndicator(false, challengeId);

            // The indicator is already cleared, so a missing challenge or an empty route list just
            // ends the flow quietly.
            if (challenge == null || routes.IsNullOrEmpty())
                return;
            
            var screen = GetComponentInParent<UIScreen>();
            if (screen == null)
            {
                log.Warn($"Unable to show next ride dialog for challenge id {challengeId}, because screen wasn't found.");
                return;
            }

            var dialogsView = screen.GetComponentInChildren<DialogsView>();
            if (dialogsView == null)
            {
                log.Warn($"Unable to show next ride dialog for challenge id {challengeId}, because dialogsView wasn't found on screen {screen}.");
                return;
            }

            // Each of the three dialog actions below hides the dialog and sets this back to true;
            // until then the overlay cannot be closed.
            dialogsView.AllowsCloseOfOverlay = false;
            var dialog = dialogsView.ShowDialog<NextRideDialog>();
            dialog.SetData(challenge, routes);
            dialog.RouteSelectedAction = (RouteInfoData route) =>
            {
                Controller.StartNextRide(route);
                dialog.Hide();
                dialogsView.AllowsCloseOfOverlay = true;
            };
            dialog.WorkoutSelectedAction = (WorkoutData workout) =>
            {
                Controller.OpenWorkoutDetail(workout.Id);
                dialog.Hide();
                dialogsView.AllowsCloseOfOverlay = true;
            };
            dialog.MainButtonClickAction = () =>
            {
                dialog.Hide();
                dialogsView.AllowsCloseOfOverlay = true;
            };
        }

        public abstract bool UpdateTrialChallengeView(TrialChallengeItem trialChallenge);

        protected void SetTrialChallengeView(TrialChallengeViewBase view, TrialChallengeItem trialChallenge)
        {
            // The controller is optional, but UpdateView runs either way; with a controller it
            // also gets the remaining trial days.
            if (view.Controller != null)
                view.Controller.Set(trialChallenge, Controller.RemainingTrialDays);
            
            view.UpdateView(trialChallenge);
        }
    }
}
