/*
 * Dashboard tile that shows instant group rides, with one tab per difficulty and one page per
 * ride. An attached controller loads the rides, and each load puts up a waiting screen. When the
 * controller reports new data, the current tab's pages are rebuilt, with SetPageData picking rides
 * of the tab's difficulty. The waiting screen is dropped once the pages are processed, and a
 * page's start action forwards its ride to StartInstantGroupRide.
 */
using System.Linq;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dashboard.DashboardTile;
using static Sydenor.UI.Common.Navigation.Node;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.InstantRides
{
    public class InstantRidesTileView : DashboardTileView
    {
        public System.Action<InstantRideInfoData> StartInstantGroupRide;
        
        private InstantRidesTileViewController controller;

        protected override void Awake()
        {
            base.Awake();

            // The controller is added in Awake so that it exists before Initialize starts the
            // first load.
            controller = this.AddComponent<InstantRidesTileViewController>();
            controller.DataUpdated = RepopulateCurrentTab;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Tabs are added in enum order, skipping values that have no tab name. MapPageIdToType
            // expects the resulting tab ids 0, 1 and 2 to be Easy, Medium and Hard.
            foreach (var enumValue in System.Enum.GetValues(typeof(InstantRideDifficulty)))
            {
                var tabName = MapTabNames((InstantRideDifficulty)enumValue);
                if (tabName != null)
                {
                    AddTabButton(tabName);
                }
            }
            
            WaitingScreen(true);
            controller.LoadInstantGroupRides();
        }

        protected override TilePageView CreatePage(int tabId, TilePageView recyclablePage)
        {
            // Reuses the recycled page when it has the right type, and otherwise creates a new
            // one.
            return (recyclablePage as InstantRidesTilePageView) ?? UIRect.Create<InstantRidesTilePageView>(transform);
        }

        protected override bool SetPageData(TilePageView page, int tabId, int pageId)
        {
            var type = InstantRidesTileView.MapPageIdToType(tabId);
            
            var rides = controller.InstantGroupRides(type);
            
            // Returns false when the tab has no ride at this index, for example page 3 of a
            // three-ride tab, or when that entry is null.
            if (rides.Count <= pageId || rides[pageId] == null) return false;

            var instantRidesTilePageView = (InstantRidesTilePageView)page;
            instantRidesTilePageView.SetData(rides[pageId]);
            // The closure captures this filtered list and index, so the start action uses the ride
            // shown when the page was filled, even if the controller's data is replaced later.
            instantRidesTilePageView.StartInstantGroupRide = () =>
            {
                StartInstantGroupRide?.Invoke(rides[pageId]);
            };
            return true;
        }

        private void RepopulateCurrentTab()
        {
            // Rebuilds the current tab starting from page 0 whenever the controller reports new
            // data.
            ProcessTabPages(CurrentTabId, 0, false);
        }

        /// <summary>
        /// Every tab change reloads all rides from the manager; the per-tab difficulty filter is
        /// applied afterwards in SetPageData.
        /// </summary>
        protected override void OnTabChange(int tabId, bool silent)
        {
            WaitingScreen(true);
            controller.LoadInstantGroupRides();
        }

        protected override void OnPagesProcessed()
        {
            base.OnPagesProcessed();
            WaitingScreen(false);
        }

        private static string MapTabNames(InstantRideDifficulty type)
        {
            return type switch
            {
                InstantRideDifficulty.Easy => I18n.Dashboard.Get("instantGroupRidesDifficultyEasy"),
                InstantRideDifficulty.Medium => I18n.Dashboard.Get("instantGroupRidesDifficultyMedium"),
                InstantRideDifficulty.Hard => I18n.Dashboard.Get("instantGroupRidesDifficultyHard"),
                _ => null
            };
        }
        
        private static InstantRideDifficulty MapPageIdToType(int pageId)
        {
            return pageId switch
            {
                0 => InstantRideDifficulty.Easy,
                1 => InstantRideDifficulty.Medium,
                2 => InstantRideDifficulty.Hard,
                _ => InstantRideDifficulty.Unknown
            };
        }
        
        public override object AnalyticsContentId()
        {
            // Reports the id of the ride on the current page, or logs a warning and returns an
            // empty string when that page has no data.
            var instantRidePageView = (InstantRidesTilePageView)PageView.GetCurrentPage();
            var instantRideInfoData = instantRidePageView != null ? instantRidePageView.Data : null;
            if (instantRideInfoData != null)
            {
                return instantRideInfoData.Id.ToString();    
            }
            log.Warn("Cannot obtain route info");
            return string.Empty;
        }

        public override string AnalyticsBaseInteractionId()
        {
            return "InstantRide_Tile";
        }

        protected override string AnalyticsTabName(int tabId)
        {
            // Tab 1 gives MediumTab, and an unmapped id gives UnknownTab.
            return MapPageIdToType(tabId) + "Tab";
        }
        
        protected override void Navigation(UINavigation navigation, NavBox surroundings = null)
        {
            base.Navigation(navigation, surroundings);
            var (_, nextNode, _, _, lastTabNode, currentPageBox) = GetBaseNodes(navigation);
            
            // Links upward from the current page's top node to the next arrow, or to the last tab
            // when there is no next arrow.
            currentPageBox.Top?.Up(nextNode ?? lastTabNode);
        }
    }
}
