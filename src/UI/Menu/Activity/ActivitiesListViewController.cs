/*
 * Fills a list view with the locally stored activities and keeps it current. Awake gets the list
 * view component and the activity manager, and Start does the first load. Every later reload,
 * after a delete or when an upload status message is handled, replaces the activity list, asks the
 * view to reload and passes the new list to ActivitiesUpdated. The list view then pulls rows
 * through the data source methods, which all index into that same list, so row count and row
 * contents come from one snapshot.
 */
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Upload;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Menu.Activity
{
    public class ActivitiesListViewController : ViewController, IListViewDataSource, IHandle<ActivityUploadStatusMessage>
    {
        /// <summary>
        /// Key under which rows made here are tagged and later fetched back through
        /// GetRecycledItem.
        /// </summary>
        private const string ListItemRecycleId = "ActivityView";

        private ActivitiesListView view;
        private IActivityManager activityManager;
        /// <summary>
        /// Starts empty, so the row count is zero until the first load.
        /// </summary>
        private List<ActivityData> activities = new List<ActivityData>();

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<ActivitiesListView>();
            activityManager = IoC.Get<IActivityManager>();
        }

        protected override void Start()
        {
            base.Start();

            LoadActivities();
        }

        private void LoadActivities()
        {
            // ToList builds a new list, so row indices stay fixed until the next reload.
            activities = activityManager.GetLocalActivities().ToList();
            view.ReloadData();
            // If no listener is set, nothing is reported.
            view.ActivitiesUpdated?.Invoke(activities);
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // The list has a single section and no header: this returns null, and GetHeaderHeight
            // returns zero.
            autoDestroy = true;

            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // The list can ask for items while it is being torn down, and then gets nothing back.
            if (listView.IsDestroyed())
            {
                return null;
            }

            ActivityData activity = activities[row];
            // A recycled row is reused if one exists; otherwise a new one is created and tagged so
            // it can be recycled later.
            ActivityView itemView = (ActivityView)listView.GetRecycledItem(ListItemRecycleId);
            if (itemView == null)
            {
                itemView = UIRect.Create<ActivityView>(listView.transform, null);
                itemView.RecycleId = ListItemRecycleId;
            }

            // Alternates the row shading: even rows (0, 2, …) get the darker background and odd
            // rows are clear.
            itemView.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;

            // reupload button
            itemView.UploadAgainButton.OnClick.RemoveAllListeners();
            // A recycled row keeps its old listeners, so they are cleared first. Without that, a
            // click would also act on the activity the row showed before.
            itemView.UploadAgainButton.OnClick.AddListener(() => { ReUploadActivity(activity); });
            // delete button
            itemView.DeleteButton.OnClick.RemoveAllListeners();
            // Reloading after the delete removes the row and lets the screen switch to its empty
            // state.
            itemView.DeleteButton.OnClick.AddListener(() => { DeleteActivity(activity); LoadActivities(); });

            UpdateView(itemView, activity);

            return itemView;
        }

        private void ReUploadActivity(ActivityData activityData)
        {
            // No cancellation token is passed, so this upload can't be cancelled from here.
            activityManager.UploadActivity(activityData, CancellationToken.None);
        }

        private void DeleteActivity(ActivityData activityData)
        {
            activityManager.Delete(activityData);
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return 80;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return activities.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
            if (listView.IsDestroyed())
            {
                return;
            }

            // Only a row that is on screen is refreshed. Rows off screen are filled when GetItem
            // builds them.
            ActivityView activityView = listView.GetVisibleItem(new ListViewPath(section, row)) as ActivityView;
            if (activityView != null)
            {
                ActivityData activity = activities[row];
                UpdateView(activityView, activity);
            }
        }

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            // Any upload status change reloads the whole list, not just one row.
            LoadActivities();
        }

        private void UpdateView(ActivityView activityView, ActivityData activity)
        {
            if (view == null)
            {
                return;
            }

            activityView.SetName(activity.Title);
            activityView.SetDate(activity.StartTimeUtc);
            activityView.SetImportState(activity.SendState);
            // While the manager reports the activity as sending, Uploading is shown whatever its
            // stored send state is.
            activityView.SetImportState(IsSending(activity) ? ActivityUploadState.Uploading : activity.SendState);
        }

        private bool IsSending(ActivityData activity)
        {
            return activityManager.IsActivitySending(activity.LocalId);
        }
    }
}
