/*
 * Holds the ordered list of tutorial steps and moves through it for the view it finds on Awake.
 * NextStep shows the next step that passes its check, calling the view's FocusChanged and then
 * TutorialStepAction, and invokes TutorialCompletedAction once the list is used up. Skipping
 * reports an analytics event before completing.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Dashboard.Challenge;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using NLog;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialViewController : ViewController
    {
        public int Steps => tutorial.Count;

        /// <summary>
        /// Number of steps consumed so far, skipped ones included; it is also the index of the next
        /// step to try.
        /// </summary>
        public int CurrentStep { get; private set; }

        public Action TutorialCompletedAction { get; set; }
        public Action TutorialStepAction { get; set; }
        private TutorialViewBase view;
        private IAnalyticEventManager analyticEventManager;
        private readonly List<TutorialStep> tutorial = new List<TutorialStep>();
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<TutorialViewBase>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
        }

        public void AddTutorialStep(TutorialStep step)
        {
            tutorial.Add(step);
        }

        public void NextStep()
        {
            // Example with three steps: the first three calls show indexes 0, 1 and 2, and the
            // fourth call completes the tutorial.
            if (CurrentStep > tutorial.Count - 1)
            {
                TutorialCompletedAction?.Invoke();
            }
            else
            {
                var item = tutorial[CurrentStep];
                // Incremented before the check, so a failing step is passed over for good and the
                // recursive call tries the next index.
                CurrentStep++;
                if (CheckTutorialStep(item))
                {
                    view.FocusChanged(item);
                    TutorialStepAction?.Invoke();
                }
                else
                {
                    NextStep();
                }
            }
        }

        private bool CheckTutorialStep(TutorialStep step)
        {
            // A challenges step is shown only when its controller has challenges; a step for any
            // other view always passes.
            return step.View is not ChallengesViewBase challenges || challenges.Controller.HasChallenges;
        }

        public void CompleteTutorial()
        {
            TutorialCompletedAction?.Invoke();
        }

        public void SkipTutorial()
        {
            SendSkippedEvent();
            CompleteTutorial();
        }

        private void SendSkippedEvent()
        {
            try
            {
                var eventBuilder = analyticEventManager.CreateEventDataCollector("app_dashboard_overview_skipped");
                // CurrentStep - 1 is the last step shown. Before any step has been shown the index
                // is -1, so the lookup throws; the exception is caught and logged, and skipping
                // still completes.
                eventBuilder.WithParameterValue("last_viewed_overview_item", tutorial[CurrentStep - 1].AnalyticId);
                eventBuilder.SendAsync().AsyncCall();
            }
            catch (Exception exception)
            {
                Log.Warn(exception, "Sending analytic event: {EventName} has failed", "app_dashboard_overview_skipped");
            }
        }
    }
}
