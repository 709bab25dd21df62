/*
 * Handles events from the search screen's list view. Selecting a workout pushes a detail screen.
 * Search start and finish set the searchInProgress flag, which decides whether the screen's
 * activity indicator is shown. Finishing a search also asks the screen to reset its navigation.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.WorkoutDetail;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class SearchWorkoutScreenController : AppScreenController
    {
        private SearchWorkoutScreenBase screen;

        private bool searchInProgress;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<SearchWorkoutScreenBase>();
        }

        /// <summary>
        /// Picks the detail screen variant for the platform and fills it with the chosen workout
        /// before pushing it onto the screen stack, so it never appears empty.
        /// </summary>
        public void SelectWorkout(WorkoutData workout)
        {
            // This local shadows the screen field and refers only to the new detail screen.
            var screen = UIScreen.CreateScreen<WorkoutDetailScreenBase,
                WorkoutDetailScreenDesktop,
                WorkoutDetailScreenMobile,
                WorkoutDetailScreenDesktop>();

            screen.Controller.Set(workout);
            ScreensController.Push(screen);
        }

        public void OnSearchStarted()
        {
            searchInProgress = true;
            CheckLoadingIndicator();
        }

        public void OnSearchFinished()
        {
            searchInProgress = false;
            CheckLoadingIndicator();

            screen.ResetNavigation();
        }

        private void CheckLoadingIndicator()
        {
            if (searchInProgress)
            {
                screen.ShowActivityIndicator();
            }
            else
            {
                screen.HideActivityIndicator();
            }
        }
    }
}
