/*
 * Loads the data behind the two workout tile tabs and tells the view to redraw a tab. The workout
 * tab takes recommended workouts synchronously from the workout manager. The training-plan tab
 * awaits the plan list, picks the active plan as the in-progress plan whose last session started
 * most recently, and then fetches that plan's next three units and the workouts they refer to. Two
 * messages are handled: refreshed category items replace the recommended list, and a workout
 * upload that succeeded or is pending reloads plans after two seconds, redrawing only if the
 * training-plan tab is showing. IsDestroyed is checked again after each await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout;
using Sydenor.UI.Dashboard.Workout;
using PeldaRia.UI.Controller;

#pragma warning disable CS4014 // Suppress reminder that 'await' operator is missing

namespace Sydenor.UI.Dashboard.Workout
{
    public class WorkoutTileViewController : ViewController, IHandle<WorkoutsCategoryItemsRefreshedMessage>, IHandle<ActivityUploadStatusMessage>
    {
        private WorkoutManager workoutManager;

        /// <summary>
        /// These start as empty lists, so the view can read them before any load without meeting
        /// null.
        /// </summary>
        public IReadOnlyList<WorkoutData> RecommendedWorkouts { get; private set; } = new List<WorkoutData>();
        public IReadOnlyList<TrainingPlanItem> TrainingPlans { get; private set; } = new List<TrainingPlanItem>();
        public IReadOnlyList<WorkoutData> ActiveTrainingPlanWorkouts { get; private set; } = new List<WorkoutData>();
        public IReadOnlyList<TrainingPlanUnit> ActiveTrainingPlanUnits { get; private set; } = new List<TrainingPlanUnit>();

        private WorkoutTileView view;
        private ITrainingPlanManager trainingPlanManager;

        public TrainingPlanItem ActiveTrainingPlanItem { get; private set; }

        /// <summary>
        /// True only once a training-plan load has found an in-progress plan that has a last
        /// session.
        /// </summary>
        public bool IsAnTrainingPlanActive => ActiveTrainingPlanItem != null;

        protected override void Awake()
        {
            base.Awake();

            workoutManager = IoC.Get<WorkoutManager>();
            trainingPlanManager = IoC.Get<ITrainingPlanManager>();

            view = GetComponent<WorkoutTileView>();
        }

        public async Task LoadDataAsync(WorkoutTileTab mapPageIdToType)
        {
            switch (mapPageIdToType)
            {
                case WorkoutTileTab.TrainingPlan:
                    await LoadTrainingPlansAsync();
                    PopulateViewTrainingPlans();
                    break;
                case WorkoutTileTab.Workout:
                    LoadRecommendedWorkouts();
                    PopulateViewWorkouts();
                    break;
                default:
                    // Any tab other than these two throws.
                    throw new ArgumentOutOfRangeException(nameof(mapPageIdToType), mapPageIdToType, null);
            }
        }

        private void LoadRecommendedWorkouts()
        {
            // Asks for up to 13 categories; the completed out value is discarded.
            const int maxCategories = 13;
            RecommendedWorkouts = workoutManager.GetCategoryItems(maxCategories, out var completed);
        }

        private async Task LoadTrainingPlansAsync()
        {
            TrainingPlans = await trainingPlanManager.GetTrainingPlansAsync();
            // The active plan is recomputed on every load. When none is found,
            // ActiveTrainingPlanUnits and ActiveTrainingPlanWorkouts keep whatever an earlier load
            // put there.
            ActiveTrainingPlanItem = GetActiveTrainingPlanItem();

            if (ActiveTrainingPlanItem != null)
            {
                await LoadTrainingPlanWorkoutsAsync();
            }
        }

        [CanBeNull]
        private TrainingPlanItem GetActiveTrainingPlanItem()
        {
            // Sorts in-progress plans with a session by start time ascending and takes the last,
            // which is the latest. For example, sessions that started on day 1 and day 3 give the
            // day-3 plan. With a null list the result is null.
            return TrainingPlans?
                .Where(tp => tp.State == TrainingPlanState.InProgress && tp.LastUserSession != null)
                .OrderBy(tp => tp.LastUserSession.StartTime)
                .LastOrDefault();
        }

        private async Task LoadTrainingPlanWorkoutsAsync()
        {
            if (TrainingPlans == null || TrainingPlans.Count == 0) return;

            // Repeats the selection made in GetActiveTrainingPlanItem on the same list, so it
            // yields the same plan.
            ActiveTrainingPlanItem = TrainingPlans
                .Where(tp => tp.State == TrainingPlanState.InProgress && tp.LastUserSession != null)
                .OrderBy(tp => tp.LastUserSession.StartTime)
                .LastOrDefault();

            if (ActiveTrainingPlanItem == null) return;

            // A failure in either fetch is logged as a warning and swallowed. If the second fetch
            // fails, the units are already updated while the workouts keep their older values.
            try
            {
                var planDetail = await trainingPlanManager.GetTrainingPlanDetailAsync(ActiveTrainingPlanItem.Id);

                ActiveTrainingPlanUnits = planDetail.Next3Units;

                var workoutIds = ActiveTrainingPlanUnits
                    .Where(unit => unit.UnitType == TrainingPlanUnitType.Workout)
                    .Select(unit => unit.UnitId)
                    .ToArray();

                // When no upcoming unit is a workout, ActiveTrainingPlanWorkouts is not changed.
                if (workoutIds.Length == 0) return;

                ActiveTrainingPlanWorkouts = await workoutManager.GetWorkoutItemsAsync(workoutIds);
            }
            catch (Exception e)
            {
                log.Warn(e, "Unable to load workout data from API");
            }
        }

        private void PopulateViewWorkouts()
        {
            // This method runs after awaits, by which time the component may have been destroyed.
            if (IsDestroyed)
                return;

            view.ProcessTabPages(WorkoutTileTab.Workout);
        }

        private void PopulateViewTrainingPlans()
        {
            if (IsDestroyed)
                return;

            view.ProcessTabPages(WorkoutTileTab.TrainingPlan);
        }

        void IHandle<WorkoutsCategoryItemsRefreshedMessage>.Handle(WorkoutsCategoryItemsRefreshedMessage message)
        {
            if (IsDestroyed || message == null)
            {
                return;
            }

            RecommendedWorkouts = message.Data;
            PopulateViewWorkouts();
        }

        async void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            // Only workout activities whose upload state is Success or Pending trigger a reload.
            if (IsDestroyed
                || (message.State != ActivityUploadState.Success && message.State != ActivityUploadState.Pending)
                || message.ActivityType != ActivityTrainingType.Workout)
            {
                return;
            }

            // After this two-second wait the component may be gone, hence the check that follows.
            await Task.Delay(2000);

            if (IsDestroyed)
                return;

            await LoadTrainingPlansAsync();

            // The plans are reloaded whatever tab is showing, but the view is redrawn only while
            // the training-plan tab is current.
            if (IsDestroyed || view.CurrentTab != WorkoutTileTab.TrainingPlan)
                return;

            PopulateViewTrainingPlans();
        }
    }
}
