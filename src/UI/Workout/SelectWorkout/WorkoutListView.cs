/*
 * Scrolling grid of workout cards under a search header, acting as its own list data source.
 * WorkoutListViewController fetches workouts and passes them to UpdateView. UpdateView chooses the
 * error, no-data or results state, sorts real results by name, updates the results count and
 * reloads the list. Each row is one recycled WorkoutListViewItem holding columnCount cards. The
 * column count is recomputed from Width only in UpdateView; GetItem, GetRowCount and the card
 * width all read that stored value. The error and no-data views are parented to the header.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Workout.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Workout.SelectWorkout {
    public class WorkoutListView : UIListView, IListViewDataSource {

        private const string ItemRecycleId = "WorkoutListItemRecycleId";
        private const int HorizontalSpace = 48;
        private const int VerticalSpace = 48;
        private const int HeaderHeight = 520;
        private const int SideInset = 160;

        public WorkoutListViewController Controller { get; private set; }
        public WorkoutSearchHeaderView HeaderView;
        public System.Action<WorkoutData> WorkoutSelected { get; set; }
        public System.Action BackButtonClicked { get; set; }
        public System.Action ErrorDisplayedChanged { get; set; }
        public ErrorView ErrorView { get; private set; }

        private NoDataView noDataView;
        private List<WorkoutData> workouts;
        private int columnCount;

        protected override void Awake() {
            base.Awake();
            Controller = this.AddComponent<WorkoutListViewController>();
        }

        protected override void Start() {
            base.Start();

            ReloadData();
        }

        protected override void Initialize() {
            base.Initialize();

            ListViewFactory.SetStyle(this);

            this.DataSource = this;

            HeaderView = UIRect.Create<WorkoutSearchHeaderView>();
            HeaderView.name = "HeaderView";
            HeaderView.CloseButton.OnClick.AddListener(() => {
                BackButtonClicked ?.Invoke();
            });
            HeaderView.SearchTextChanged = this.Controller.SearchTextChanged;
            HeaderView.SearchEnterPressed = this.Controller.SearchEnterPressed;
            HeaderView.SetResultsLabel(0);
        }

        /// <summary>
        /// A null list means the fetch failed and shows the error view. An empty list shows the
        /// no-data view. Any other list is kept and any empty-state view is removed. The count
        /// label reads 0 for errors and while placeholder entries are present.
        /// </summary>
        public void UpdateView(IReadOnlyList<WorkoutData> workouts) {
            this.columnCount = this.GetColumnCount();

            if (workouts == null) {
                this.workouts = null;
                ShowError();
            } else if (workouts.Count == 0) {
                this.workouts = new List<WorkoutData>();
                ShowNoData();
            } else {
                this.workouts = SortWorkouts(workouts);
                HideEmptyState();
            }

            if (this.workouts != null && ! ArePlaceholdersDisplayed()) {
                HeaderView.SetResultsLabel(this.workouts.Count);
            } else {
                HeaderView.SetResultsLabel(0);
            }

            // Reloading before scrolling to the top makes the new content start from its first
            // row.
            ReloadData();
            ScrollToTop(false);
            LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// The controller fills the list with null entries while a search runs; GetItem hands these
        /// to the cards like any other entry.
        /// </summary>
        private bool ArePlaceholdersDisplayed() {
            return this.workouts.Any(w => w == null);
        }

        /// <summary>
        /// Only one error view exists at a time; a repeated failure keeps the existing one. Its
        /// retry button asks the controller to search again and clears the empty state.
        /// ErrorDisplayedChanged fires each time the view appears.
        /// </summary>
        private void ShowError() {
            if (this.ErrorView != null) {
                return;
            }

            HideEmptyState();
            this.ErrorView = UIRect.Create<ErrorView>(HeaderView.transform);
            this.ErrorView.SetButtonAction(() => {
                Controller.Retry();
                HideEmptyState();
            });
            this.ErrorView.TrimSize();

            ErrorDisplayedChanged?.Invoke();
            this.NeedsLayoutChildren = true;
        }

        private void ShowNoData() {
            if (this.noDataView != null) {
                return;
            }

            HideEmptyState();
            this.noDataView = UIRect.Create<NoDataView>(HeaderView.transform);
            this.noDataView.SetLabel(I18n.Workout.Get("noWorkoutsToDisplay"));
            this.noDataView.TrimSize();

            this.NeedsLayoutChildren = true;
        }

        /// <summary>
        /// ErrorDisplayedChanged fires only when an error view was actually removed, not when just
        /// the no-data view goes.
        /// </summary>
        private void HideEmptyState() {
            if (this.ErrorView != null) {
                Object.Destroy(this.ErrorView.gameObject);
                this.ErrorView = null;

                ErrorDisplayedChanged?.Invoke();
            }

            if (this.noDataView != null) {
                Object.Destroy(this.noDataView.gameObject);
                this.noDataView = null;
            }

            this.NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Each card slot counts as 412 units including one gap, and one gap is added back because
        /// n cards have only n−1 gaps. Example: Width 1920 gives (1920 − 320 + 48) / 412 = 4
        /// columns. A narrow view still gets at least 1 column.
        /// </summary>
        public int GetColumnCount() {
            var columnCount = (Width - 2 * SideInset + HorizontalSpace) / 412f;

            return Mathf.Max(1, Mathf.RoundToInt(columnCount));
        }

        /// <summary>
        /// The same header instance is returned every time, and autoDestroy is false so the list
        /// does not destroy it.
        /// </summary>
        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy) {
            autoDestroy = false;

            return HeaderView;
        }

        public float GetHeaderHeight(UIListView listView, int section) {
            return HeaderHeight;
        }

        /// <summary>
        /// Reuses a recycled row when one is available, then grows or shrinks its cards to the
        /// current columnCount, because the row may have been built for another width. Slots past
        /// the end of the list are hidden. Cards are left as they are when workouts is null.
        /// </summary>
        public UIListViewItem GetItem(UIListView listView, int section, int row) {
            WorkoutListViewItem item = GetRecycledItem(ItemRecycleId) as WorkoutListViewItem;

            if (item == null) {
                item = UIRect.Create<WorkoutListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
                item.Space = HorizontalSpace;
            }

            while (item.Count < columnCount) {
                var workoutView = UIRect.Create<WorkoutCardSmall>(this.transform);
                workoutView.AddComponent<Sydenor.UI.Workout.Common.Cards.SelectableCard>();
                item.Add(workoutView);
                item.NeedsLayoutChildren = true;
            }

            while (item.Count > columnCount) {
                WorkoutCardSmall last = item.GetLast();
                Object.Destroy(last.gameObject);
                item.Remove(last);
                item.NeedsLayoutChildren = true;
            }

            // Example: Width 1920 with 4 columns gives (1920 − 320 − 3 × 48) / 4 = 364 per card.
            var workoutViewWidth = GetWorkoutViewWidth(columnCount);

            for (var column = 0; column < columnCount; ++column) {
                // With 4 columns, row 2, column 2 maps to workout index 10; with 10 workouts that
                // slot is hidden.
                var offset = row * columnCount + column;
                WorkoutCardSmall workoutView = item.Get(column);
                workoutView.Width = workoutViewWidth;

                if (this.workouts != null) {
                    if (offset < workouts.Count) {
                        workoutView.Hidden = false;
                        SetWorkoutViewData(workoutView, this.workouts[offset], offset);
                    } else {
                        workoutView.Hidden = true;
                    }
                }
            }

            return item;
        }

        private void SetWorkoutViewData(WorkoutCardSmall workoutView, WorkoutData workoutData, int offset) {
            var selectableView = workoutView.GetComponent<Sydenor.UI.Workout.Common.Cards.SelectableCard>();
            // Placeholders get no click handler; every card drops the listener from its previous
            // recycled use first.
            if (selectableView != null) {
                selectableView.OnClick.RemoveAllListeners();
                if (workoutData != null) {
                    selectableView.OnClick.AddListener(() => {
                        WorkoutSelected?.Invoke(workoutData);
                    });
                }
            }

            workoutView.Set(workoutData);
            workoutView.PlaceholderColorCoefficient = offset;
        }

        private float GetWorkoutViewWidth(int columnCount) {
            return (Width - (2 * SideInset) - ((columnCount - 1) * HorizontalSpace)) /  columnCount;
        }

        public float GetItemHeight(UIListView listView, int section, int row) {
            return 224f;
        }

        /// <summary>
        /// Rounds up so a partly filled last row still appears: 10 workouts in 4 columns give 3
        /// rows. The error state, where workouts is null, has no rows.
        /// </summary>
        public int GetRowCount(UIListView listView, int section) {
            if (this.workouts == null) {
                return 0;
            }

            return (int)System.Math.Ceiling(this.workouts.Count / (float) this.columnCount);
        }

        public int GetSectionCount(UIListView listView) {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row) {
        }

        /// <summary>
        /// A list with any null placeholder is copied in its given order, because the ordering
        /// below reads Name from every entry.
        /// </summary>
        private List<WorkoutData> SortWorkouts(IEnumerable<WorkoutData> workouts) {
            if (workouts.Any(w => w == null)) {
                return workouts.ToList();
            }

            return workouts.OrderBy(w => w.Name).ToList();
        }

        /// <summary>
        /// The error and no-data views are centred on the header's width and placed 20 units past
        /// its height, in the header's coordinates.
        /// </summary>
        protected override void LayoutChildren() {
            base.LayoutChildren();

            if (this.ErrorView != null) {
                this.ErrorView.CenterX = HeaderView.Width / 2f;
                this.ErrorView.Top = HeaderView.Height + 20;
            }

            if (this.noDataView != null) {
                this.noDataView.CenterX = HeaderView.Width / 2f;
                this.noDataView.Top = HeaderView.Height + 20;
            }
        }
    }
}
