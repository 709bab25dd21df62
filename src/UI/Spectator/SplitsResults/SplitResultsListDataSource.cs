/*
 * Provides rows for the splits results list as a single section with no headers. Row views are
 * recycled under one id and filled from the public Data list. Each row's time is compared with
 * Data[0]'s, so the first entry acts as the leader: that row shows an absolute time and every
 * other row shows a gap.
 */
using System.Collections.Generic;
using Sydenor.UI.Training.RidersList;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitResultsListDataSource : IListViewDataSource
    {
        /// <summary>
        /// Filled by callers. Its count is the row count, and index 0 is treated as the leader.
        /// </summary>
        public List<ResultWrapper> Data = new List<ResultWrapper>();

        private const string RecycleId = "SplitResultListView";

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // A null header with zero height means the list has no visible headers.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0f;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // Only this method assigns the recycle id, so recycled items under it were created
            // here as SplitResultsListViewItem. When none is available, a new one is created under
            // the list view.
            SplitResultsListViewItem itemView = (SplitResultsListViewItem)listView.GetRecycledItem(RecycleId);
            if (itemView == null)
            {
                itemView = UIRect.Create<SplitResultsListViewItem>(listView.transform);
                itemView.RecycleId = RecycleId;
            }

            // Including the row index in the name makes rows distinguishable in the hierarchy.
            itemView.name = $"{nameof(SplitResultsListViewItem)}#{row}";
            UpdateItem(itemView, row);
            return itemView;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return SplitResultsListViewItem.ViewHeight;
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
            // Only rows currently visible are refreshed. Off-screen rows get their data when
            // GetItem builds them.
            if (listView.GetVisibleItem(new ListViewPath(section, row)) is SplitResultsListViewItem itemView)
            {
                UpdateItem(itemView, row);
            }
        }

        private void UpdateItem(SplitResultsListViewItem itemView, int row)
        {
            ResultWrapper result = Data[row];
            // Requires a non-empty Data. For row 0 both times are equal, so that row displays an
            // absolute time instead of a gap.
            ResultWrapper leaderResult = Data[0];
            itemView.SetResult(result.Position, result.UserColor, result.UserAvatarUrl, result.NameLong,
                result.CountryCode, result.TeamName, result.Time.TotalSeconds, leaderResult.Time.TotalSeconds,
                result.IsFollowedRider);
        }
    }
}
