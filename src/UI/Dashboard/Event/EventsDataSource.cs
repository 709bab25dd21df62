/*
 * Feeds a UI list view one headerless section of 64-unit rows, one row per event in the public
 * Data list. GetItem reuses an EventListItemView from the list's recycle pool, or creates one,
 * then fills it through the private UpdateItem. The public UpdateItem also uses that path to
 * refresh a row already on screen. Data can be replaced directly; the list controller's Data
 * setter does this and then reloads the view.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventsDataSource : IListViewDataSource
    {
        private const string RecycleId = "OnlineRaceView";

        /// <summary>
        /// Row indexes map straight into this list, and GetRowCount reports its Count, so the two
        /// stay in step once the view reloads.
        /// </summary>
        public List<EventData> Data = new List<EventData>();

        private readonly UnitSystem unitSystem;
        private readonly int loggedUserId;
        private readonly EventsDashboardViewController dashboardController;

        public EventsDataSource(int loggedUserId, EventsDashboardViewController dashboardController, UnitSystem unitSystem)
        {
            this.loggedUserId = loggedUserId;
            this.dashboardController = dashboardController;
            this.unitSystem = unitSystem;
        }

        public PeldaRia.UI.UIRect GetHeader(PeldaRia.UI.ListView.UIListView listView, int section, out bool autoDestroy)
        {
            // No section header: a null view with the height below set to zero.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(PeldaRia.UI.ListView.UIListView listView, int section) => 0f;

        public UIListViewItem GetItem(PeldaRia.UI.ListView.UIListView listView, int section, int row)
        {
            var view = RecycleOrCreateItem<EventListItemView>(listView, RecycleId);
            UpdateItem(view, row);
            return view;
        }

        public float GetItemHeight(PeldaRia.UI.ListView.UIListView listView, int section, int row) => 64f;

        public int GetRowCount(PeldaRia.UI.ListView.UIListView listView, int section)
        {
            return Data.Count;
        }

        public int GetSectionCount(PeldaRia.UI.ListView.UIListView listView)
        {
            return 1;
        }

        /// <summary>
        /// Refreshes a row in place only if it is on screen; a destroyed list, or a row not
        /// currently visible, returns without doing anything.
        /// </summary>
        public void UpdateItem(PeldaRia.UI.ListView.UIListView listView, int section, int row)
        {
            if (listView.IsDestroyed())
                return;
            
            var itemView = listView.GetVisibleItem(new ListViewPath(section, row)) as EventListItemView;
            if (itemView == null)
                return;

            UpdateItem(itemView, row);
        }

        private void UpdateItem(EventListItemView itemView, int row)
        {
            EventData eventData = Data[row];

            // Compared by Id, so a different EventData instance with the same Id is still
            // highlighted; a null SelectedEvent highlights nothing.
            if (dashboardController.SelectedEvent?.Id == eventData.Id)
            {
                itemView.BackgroundColor = Colors.Blue;
                itemView.ProfileColor = Colors.DarkGray33;
            }
            else
            {
                itemView.ProfileColor = Colors.Gray33;
                // Rows are striped: even rows get Black25 and odd rows are clear, so row 0 is
                // shaded and row 1 is not.
                itemView.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }

            // The distance passed is the total race length; for example, a multi-lap event of 3
            // laps at 10 per lap shows 30.
            itemView.Set(
                eventData.Id,
                eventData.Name,
                eventData.OwnerName,
                eventData.IsUserRegistered(loggedUserId),
                eventData.RouteProfileUrl,
                eventData.IsExclusive,
                eventData.Type,
                eventData.PasswordRequired,
                eventData.SmartTrainersOnly,
                eventData.IsMultiLap ? eventData.Laps * eventData.Distance : eventData.Distance,
                eventData.RacerIds.Count,
                eventData.IsMultiLap,
                eventData.StartTimeUtc,
                unitSystem);
        }
        
        private static TItemType RecycleOrCreateItem<TItemType>(PeldaRia.UI.ListView.UIListView listView, string recycleId) where TItemType : PeldaRia.UI.ListView.UIListViewItem
        {
            // A direct cast, so any item pooled under this recycle id has to be a TItemType.
            var item = (TItemType)listView.GetRecycledItem(recycleId);

            if (item != null)
                return item;

            item = UIRect.Create<TItemType>(listView.transform);
            // Tagging the new item lets the list hand it back through GetRecycledItem under the
            // same id once it scrolls out.
            item.RecycleId = recycleId;

            return item;
        }
    }
}
