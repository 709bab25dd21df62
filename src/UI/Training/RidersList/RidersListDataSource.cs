/*
 * Feeds the riders list view from Data, a list of RiderWrapper rows in one section with no header.
 * Items come from the view's recycle pool or are created, then filled by the private UpdateItem.
 * UpdateItem reads rank, followed rider and screen scale back from the owning RidersListView.
 * Data[0] is treated as the leader for every row, so Data must be in display order with the leader
 * first.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersListDataSource : IListViewDataSource
    {
        private const string RecycleId = "RiderView";

        private readonly UnitSystem unitSystem;
        private readonly RidersListView view;

        public List<RiderWrapper> Data = new List<RiderWrapper>();

        /// <summary>
        /// When true, rows show their rank and a + gap to the leader.
        /// </summary>
        public bool OnlineRace { get; set; }

        public RidersListDataSource(UnitSystem unitSystem, RidersListView view)
        {
            this.unitSystem = unitSystem;
            this.view = view;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // A recycled item is cast straight to RiderListViewItem, so the pool under this id
            // must hold only such rows.
            var itemView = (RiderListViewItem)listView.GetRecycledItem(RecycleId);
            if (itemView == null)
            {
                itemView = UIRect.Create<RiderListViewItem>(listView.transform);
            }

            UpdateItem(itemView, row);
            return itemView;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return RiderListViewItem.ViewHeight;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        /// <summary>
        /// Refreshes a row in place only while it is visible. An off-screen row is filled when
        /// GetItem next returns it.
        /// </summary>
        public void UpdateItem(UIListView listView, int section, int row)
        {
            if (listView.GetVisibleItem(new ListViewPath(section, row)) is RiderListViewItem visibleItemView)
            {
                UpdateItem(visibleItemView, row);
            }
        }

        private void UpdateItem(RiderListViewItem itemView, int row)
        {
            // row must be below Data.Count, and GetRowCount keeps the view inside that range.
            var riderData = Data[row];
            var leader = Data[0];
            var rank = view.GetRiderRank(riderData.RiderId, riderData.UserId);

            itemView.name = $"{nameof(RiderListViewItem)}#{rank}";
            // W/kg is power divided by weight; for example, 300 W at 75 kg gives 4.0. It stays
            // double.MinValue when power is missing, as it is for split results. A FollowedRiderId
            // of -1, the default, highlights no row. A missing scale function counts as scale 1,
            // which shows all columns.
            itemView.SetRider(
                riderData.Rider,
                rank,
                unitSystem,
                riderData.AvatarUrl,
                riderData.UserColor,
                riderData.NameLong,
                riderData.CountryCode,
                riderData.TeamName,
                riderData.Power > double.MinValue ? riderData.Power / riderData.Weight : double.MinValue,
                riderData.Speed,
                isLeader: row == 0,
                leaderRouteDistance: leader.RouteDistance,
                routeDistance: riderData.RouteDistance,
                leaderFinishTime: leader.FinishTime,
                finishTime: riderData.FinishTime,
                followedRider: view.FollowedRiderId >= 0 && riderData.RiderId == view.FollowedRiderId,
                onlineRace: OnlineRace,
                screenScale: view.GetScreenScaleFunc?.Invoke() ?? 1);
        }
    }
}
