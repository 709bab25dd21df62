/*
 * Builds the shared search-workout screen. Awake attaches a SearchWorkoutScreenController.
 * Initialize then places a WorkoutListView under the top bar and routes the list's back,
 * selection, search-started and search-finished callbacks to that controller. Subclasses adjust
 * keyboard navigation through ResetNavigation, which the controller calls after each search
 * finishes.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class SearchWorkoutScreenBase : BaseWorkoutScreen
    {
        protected SearchWorkoutScreenController controller;
        protected WorkoutListView workoutListView;

        public override string DisplayName => I18n.Workout.Get("searchWorkout").ToUpper();

        protected override void Awake()
        {
            base.Awake();

            // Initialize reads this field to wire the list view callbacks, so it has to be set
            // before Initialize runs.
            controller = this.AddComponent<SearchWorkoutScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            workoutListView = UIRect.Create<WorkoutListView>(transform, "workoutListView");
            workoutListView.BackButtonClicked = Close;
            workoutListView.AllowsSelection = false;
            workoutListView.WorkoutSelected = controller.SelectWorkout;
            workoutListView.Controller.SearchStarted = controller.OnSearchStarted;
            workoutListView.Controller.SearchFinished = controller.OnSearchFinished;

            Destroy(workoutListView.VerticalScrollBar.gameObject);
        }

        /// <summary>
        /// Does nothing here; subclasses override it to rebuild focus navigation when a search
        /// ends.
        /// </summary>
        public virtual void ResetNavigation() { }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The list fills the full width and the height left below the top bar. For example, a
            // height of 800 with topBar.Bottom at 120 gives a list 680 high, offset 120 from the
            // top.
            workoutListView.Size = new Vector2(Width, Height - topBar.Bottom);
            workoutListView.Content.Width = Width;
            workoutListView.Layout(0.5f, 0, 0.5f, 0, 0, topBar.Bottom, 0, 0);
        }
    }
}
