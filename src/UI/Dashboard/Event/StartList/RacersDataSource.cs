/*
 * Feeds the start list's list view from a single section of riders held in Data, with no header.
 * Item views are reused by recycle id and filled through RacersListItemView.SetData with the
 * leader id and external flag given at construction.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using UnityEngine;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Dashboard.Event.StartList
{
    public class RacersDataSource : IListViewDataSource
    {
        private const string RecycleId = "RacersView";
        private readonly int groupRideLeaderId;
        private readonly bool isExternal;
        public List<EventRiderData> Data = new List<EventRiderData>();
        /// <summary>
        /// A leader id of -1 highlights no rider unless one has that user id; isExternal switches
        /// the shown name and enables the team line.
        /// </summary>
        public RacersDataSource(int groupRideLeaderId = -1, bool isExternal = false)
        {
            this.groupRideLeaderId = groupRideLeaderId;
            this.isExternal = isExternal;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0f;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var item = Data[row];

            var itemView = (RacersListItemView)listView.GetRecycledItem(RecycleId);
            if (itemView == null)
            {
                itemView = UIRect.Create<RacersListItemView>(listView.transform);
                itemView.RecycleId = RecycleId;
            }

            // Odd rows are clear and even rows Black25, the same pair the item's Selected setter
            // restores.
            itemView.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            itemView.SetData(item, groupRideLeaderId, isExternal);

            return itemView;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
            // Only a visible row is refreshed; for any other row this does nothing.
            if (!(listView.GetVisibleItem(new ListViewPath(section, row)) is RacersListItemView itemView))
            {
                return;
            }

            var item = Data[row];
            itemView.SetData(item, groupRideLeaderId, isExternal);
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return RacersListItemView.ViewHeight;
        }
    }
}
