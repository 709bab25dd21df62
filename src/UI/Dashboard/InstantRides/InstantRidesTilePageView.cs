/*
 * Dashboard tile page that shows one instant group ride: its name, a rider count, a
 * watts-per-kilogram figure and a join button that raises StartInstantGroupRide. Awake attaches an
 * InstantRidesTilePageViewController, which stores the ride data and pushes the live rider count
 * and background image back into this view. Initialize must run before SetData or SetRiderCount,
 * because it creates the labels they write to.
 */
#nullable enable

using System;

using PeldaRia.UI;

using Sydenor.UI.Common;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Utils;

using UnityEngine;

namespace Sydenor.UI.Dashboard.InstantRides
{
    public class InstantRidesTilePageView : ActionTilePageDetailView
    {
        private const string RacersIconPath = "Images/Icons/icon-cyclist";
        private const string PowerIconPath = "Images/Icons/icon-power-new";

        /// <summary>
        /// Shown until a real count arrives, and again whenever the count comes in as -1.
        /// </summary>
        private const string UnknownRidersCountString = "-";

        public Action? StartInstantGroupRide;
        private UIImageLabel racerCountLabel = null!;
        private UIImageLabel wattsPerKgLabel = null!;


        private InstantRidesTilePageViewController controller = null!;
        public InstantRideInfoData? Data => controller.Data;

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<InstantRidesTilePageViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            SmallTitleLabel.Text = I18n.Dashboard.Get("instantGroupRidesRidingNow");
            SmallTitleLabel.TrimSize();

            racerCountLabel = AddStat(RacersIconPath, 14f);
            racerCountLabel.Text = UnknownRidersCountString;

            wattsPerKgLabel = AddStat(PowerIconPath, 14f);

            ActionButton.Text = I18n.Dashboard.Get("instantGroupRidesJoinNow");
            ActionButton.SetPreferredWidth();
            // The lambda reads the field at click time, so a handler assigned after Initialize
            // still gets the click; with none assigned the click does nothing.
            ActionButton.OnClick.AddListener(() => { StartInstantGroupRide?.Invoke(); });

            ActionButton.Active = true;
        }

        public void SetData(InstantRideInfoData infoData)
        {
            // The controller stores the data first, then starts the rider count request and sets
            // the background image.
            controller.Set(infoData);
            MainTitleLabel.Text = infoData.Name;
            wattsPerKgLabel.Text = Units.FormatWkg(infoData.LeaderWattsPerKg);
            wattsPerKgLabel.TrimSize();
            // The new name and wkg text change sizes, so the children are laid out again.
            NeedsLayoutChildren = true;
        }

        public void SetRiderCount(int ridersCount)
        {
            // -1 stands for an unknown count: SetRiderCount(-1) shows "-" and SetRiderCount(12)
            // shows "12".
            racerCountLabel.Text = ridersCount == -1 ? UnknownRidersCountString : ridersCount.ToString();
            racerCountLabel.TrimSize();
        }

        protected override (string, string) ActionButtonAnalyticsStrings()
        {
            var trackedStrings = base.ActionButtonAnalyticsStrings();
            // Keeps the base class's second string and replaces only the first with a fixed
            // instant-ride identifier.
            return ("InstantRide_Tile_ActionButton", trackedStrings.Item2);
        }
    }
}
