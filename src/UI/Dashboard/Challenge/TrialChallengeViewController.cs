/*
 * Holds a trial challenge and tracks the current task, which is the first task not completed. It
 * exposes the previous, current and next tasks to the view. The start and detail actions are
 * forwarded to callbacks that the owner assigns. Set must run before reading any task property,
 * because they all index TrialChallenge.Tasks.
 */
using System;
using System.Linq;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class TrialChallengeViewController : ViewController
    {
        private ITrialChallengeManager trialChallengeManager;

        private int currentTaskIndex;
        public Action<TrialChallengeTaskItem> StartTrialTaskAction { get; set; }
        public Action<string> OpenTrialTaskDetailAction { get; set; }
        public TrialChallengeItem TrialChallenge { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Resolved from the Caliburn.Micro IoC container when the component wakes.
            trialChallengeManager = Caliburn.Micro.IoC.Get<ITrialChallengeManager>();
        }

        public int CurrentTaskIndex
        {
            get => currentTaskIndex;
            private set
            {
                // Clamps into 0 to Count-1.
                if (value < 0)
                {
                    currentTaskIndex = 0;
                    return;
                }
                if (value > TrialChallenge.Tasks.Count - 1)
                {
                    currentTaskIndex = TrialChallenge.Tasks.Count - 1;
                    return;
                }
                currentTaskIndex = value;
            }
        }

        public TrialChallengeTaskItem CurrentTask => TrialChallenge.Tasks[CurrentTaskIndex];
        /// <summary>
        /// Previous is null at the first task and next is null at the last task.
        /// </summary>
        public TrialChallengeTaskItem PreviousTask => CurrentTaskIndex > 0 ? TrialChallenge.Tasks[CurrentTaskIndex-1] : null;
        public TrialChallengeTaskItem NextTask => CurrentTaskIndex < TrialChallenge.Tasks.Count - 1 ? TrialChallenge.Tasks[CurrentTaskIndex+1] : null;
        public int TrialRemainingDays { get; private set; }

        public void Set(TrialChallengeItem data, int remainingDays)
        {
            // Null data or missing tasks are ignored, so the earlier challenge and day count stay
            // in place.
            if (data == null || data.Tasks == null)
                return;

            TrialRemainingDays = remainingDays;
            TrialChallenge = data;
            // FindIndex returns -1 when every task is completed, and the setter clamps that to 0.
            // For example, [done, done, open, open] gives 2, with previous at 1 and next at 3. If
            // all are done, the result is 0.
            CurrentTaskIndex = TrialChallenge.Tasks.ToList().FindIndex(task => !task.IsCompleted);
        }

        public void CurrentTaskStart()
        {
            // Does nothing when no start callback is assigned.
            StartTrialTaskAction?.Invoke(CurrentTask);
        }

        public void CurrentTaskDetailOpen()
        {
            // The URL comes from the trial challenge manager. Without an assigned callback,
            // nothing is opened.
            OpenTrialTaskDetailAction?.Invoke(trialChallengeManager.GetChallengeDetailUrl(CurrentTask));
        }
    }
}
