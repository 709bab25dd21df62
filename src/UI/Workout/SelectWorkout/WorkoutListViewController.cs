/*
 * Debounced workout search behind WorkoutListView. Each text change resets a 0.5-second timer.
 * Update counts it down and starts a search once the text has at least 3 characters, no search is
 * running and the timer has run out. Pressing Enter while the field is focused zeroes the timer.
 * While a search runs, the view shows a block of null placeholder entries. When the search ends,
 * its results are applied only if the text has not changed meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout {

    public class WorkoutListViewController : ViewController {

        private const int SearchMinimumLength = 3;
        private static readonly TimeSpan TimeoutDuration = TimeSpan.FromMilliseconds(500);

        private WorkoutListView view;
        private WorkoutManager workoutManager;

        private CancellationTokenSource cancellationSource;
        private IReadOnlyList<WorkoutData> workouts;
        private Task<IReadOnlyList<WorkoutData>> searchTask;

        private string searchText;
        /// <summary>
        /// Set by each new text and cleared when a search starts. Text typed during a running
        /// search therefore triggers another search after that one ends.
        /// </summary>
        private bool searchTextChanged;
        private float timeout;

        public System.Action SearchStarted { get; set; }
        public System.Action SearchFinished { get; set; }

        public bool Searching {
            get {
                return this.searchTask != null && !this.searchTask.IsCompleted;
            }
        }

        public WorkoutListViewController() {
            this.timeout = (float) TimeoutDuration.TotalSeconds;
        }

        protected override void Awake() {
            base.Awake();

            this.view = this.GetComponent<WorkoutListView>();
            this.workoutManager = IoC.Get<WorkoutManager>();
        }

        private void Update() {
            this.timeout = Mathf.Max(0f, this.timeout - Time.deltaTime);

            SearchCheck();
        }

        private void SearchCheck() {
            // The flag is tested first, so searchText is only read after SearchTextChanged has
            // assigned it.
            if (!this.searchTextChanged || this.searchText.Length < SearchMinimumLength) {
                return;
            }
            if (this.Searching) {
                return;
            }
            if (this.timeout > 0f) {
                return;
            }

            this.searchTextChanged = false;

            Search();
        }

        private async void Search() {
            if (this.Searching) {
                return;
            }

            workouts = new WorkoutData[GetPlaceholderCount()];
            UpdateView();

            SearchStarted?.Invoke();

            // Captured so the result can be matched against whatever text is current when the
            // search ends.
            var searchText = this.searchText;

            this.cancellationSource = new CancellationTokenSource();
            this.searchTask = this.workoutManager.SearchWorkouts(searchText, this.cancellationSource.Token);

            var result = await this.searchTask;

            if (this.cancellationSource != null) {
                this.cancellationSource.Dispose();
                this.cancellationSource = null;
            }

            // If the component was destroyed during the await, it stops here, before any callback
            // or view update.
            if (this.IsDestroyed) {
                return;
            }

            SearchFinished?.Invoke();

            // Results for text that has since changed are dropped; the still-set searchTextChanged
            // flag lets SearchCheck start a fresh search.
            if (String.Equals(searchText, this.searchText)) {
                this.workouts = result;
                UpdateView();
            }
        }

        /// <summary>
        /// Two rows of placeholders minus one card; for example, 4 columns give 7 placeholders.
        /// </summary>
        private int GetPlaceholderCount() {
            return this.view.GetColumnCount() * 2 - 1;
        }

        private void CancelSearch() {
            if (this.cancellationSource != null) {
                this.cancellationSource.Cancel();
            }
        }

        private void UpdateView() {
            this.view.UpdateView(this.workouts);
        }

        public void SearchTextChanged(string text) {
            if (String.Equals(this.searchText, text)) {
                return;
            }

            this.searchText = text;
            this.searchTextChanged = true;
            CancelSearch();

            // Text under 3 characters clears the results at once with an empty list, which the
            // view shows as its no-data state, and no search is scheduled.
            if (this.searchText.Length < SearchMinimumLength) {
                workouts = new WorkoutData[0];
                UpdateView();
                return;
            }

            this.timeout = (float) TimeoutDuration.TotalSeconds;
        }

        public void SearchEnterPressed(bool focused) {
            if (focused) {
                this.timeout = 0f;
            }
        }

        public void Retry() {
            if (this.searchText.Length < SearchMinimumLength) {
                return;
            }

            Search();
        }
    }
}
