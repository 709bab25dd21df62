/*
 * Dashboard tile with tabs for races, group rides and, when ShowWorkoutTile is set, paced rides,
 * each paging through items. Initialize adds the event controller and the optional paced-rides
 * controller, and points their DataUpdated callbacks at RepopulateCurrentTab. A tab change
 * triggers ReloadCurrentTab, which asks the matching controller to load. The base class then calls
 * CreatePage and SetPageData for each page, and tab ids 0, 1 and 2 are translated by two switch
 * helpers. It also wires navigation and reports analytics ids.
 */
using System;
using JetBrains.Annotations;
using PeldaRia.UI;
using Sydenor.Backend.Event;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Dashboard.InstantRides;
using static Sydenor.UI.Common.Navigation.Node;


namespace Sydenor.UI.Dashboard.UpcomingEvents
{
    public class UpcomingEventsViewBase : DashboardTileView
    {
        private const string RacesIconPath = "Images/Icons/icon-race";
        private const string GroupRidesIconPath = "Images/Icons/icon-groupride";
        private const string PacedRidesIconPath = "Images/Icons/icon-paced-ride";

        /// <summary>
        /// Set by the owner; each paced-ride page's start action invokes it with that page's ride
        /// data.
        /// </summary>
        public Action<InstantRideInfoData> StartInstantGroupRide;

        private UpcomingEventViewController controller;
        private InstantRidesTileViewController pacedRidesController;

        protected override void Initialize()
        {
            base.Initialize();
            controller = AddComponent<UpcomingEventViewController>();
            // The event controller's waiting signal drives this tile's waiting screen.
            controller.WaitingStateChanged = WaitingScreen;
            controller.DataUpdated = RepopulateCurrentTab;

            // The paced-rides controller and its tab are created under the same flag, so tab 2
            // exists only when pacedRidesController is set.
            if (controller.ShowWorkoutTile)
            {
                pacedRidesController = AddComponent<InstantRidesTileViewController>();
                pacedRidesController.DataUpdated = RepopulateCurrentTab;
            }

            // Tabs are added as races, group rides, then paced rides, the same order as ids 0, 1
            // and 2 in MapPageIdToType.
            AddTabButton(I18n.Dashboard.Get("upcomingEventRacesButton"), RacesIconPath).Space = 8;
            AddTabButton(I18n.Dashboard.Get("upcomingEventGroupRidesButton"), GroupRidesIconPath);

            if (controller.ShowWorkoutTile)
            {
                AddTabButton(I18n.Dashboard.Get("upcomingEventTabPacedRides"), PacedRidesIconPath);
            }

            PlaceholderLabel.Text = I18n.Dashboard.Get("upcomingEventNoEvent");
        }

        public void ReloadCurrentTab()
        {
            // Does nothing once the tile is destroyed or inactive.
            if (IsDestroyed() || !isActiveAndEnabled) { return; }

            if (MapPageIdToType(CurrentTabId) == UpcomingEventsTileTab.PacedRide)
            {
                pacedRidesController.LoadInstantGroupRides();
            }
            else
            {
                // The reload task is handed to AsyncCall with a label instead of being awaited
                // here.
                controller.ReloadEvents(MapPageIdToEventType(CurrentTabId)).AsyncCall(null, null, "ReloadCurrentTab");
            }
        }

        private void RepopulateCurrentTab()
        {
            ProcessTabPages(CurrentTabId, silent: false);
        }

        protected override void OnTabChange(int tabId, bool silent)
        {
            ReloadCurrentTab();
        }

        protected override bool SetPageData(TilePageView page, int tabId, int pageId)
        {
            switch (MapPageIdToType(tabId))
            {
                case UpcomingEventsTileTab.Race:
                case UpcomingEventsTileTab.GroupRide:
                    var events = controller.GetEvents(MapPageIdToEventType(tabId));
                    // Returning false tells the base class there is no item for this page; with
                    // three events, page 3 returns false.
                    if (events.Count <= pageId)
                    {
                        return false;
                    }

                    var eventDetailPageView = (EventDetailPageView)page;
                    eventDetailPageView.Controller.SetEventData(events[pageId]);
                    break;
                case UpcomingEventsTileTab.PacedRide:
                    var data = pacedRidesController.Data;
                    if (data.Count <= pageId || data[pageId] == null)
                    {
                        return false;
                    }

                    // Copies the page index for the closure, which reads the captured list at
                    // click time.
                    var recurrenceId = pageId;
                    var instantRidesTilePageView = (InstantRidesTilePageView)page;
                    instantRidesTilePageView.SetData(data[pageId]);
                    instantRidesTilePageView.StartInstantGroupRide = () => this.StartInstantGroupRide?.Invoke(data[recurrenceId]);

                    break;
                default: throw new ArgumentOutOfRangeException();
            }

            return true;
        }

        protected override TilePageView CreatePage(int tabId, TilePageView recyclablePage)
        {
            switch (MapPageIdToType(tabId))
            {
                case UpcomingEventsTileTab.Race:
                case UpcomingEventsTileTab.GroupRide:
                    // Reuses the recycled page when it has the right type, and reassigns the
                    // server clock in both cases.
                    TilePageView page = recyclablePage as EventDetailPageView ?? UIRect.Create<EventDetailPageView>();
                    ((EventDetailPageView)page).GetServerTimeUtc = controller.GetServerTime;
                    return page;
                case UpcomingEventsTileTab.PacedRide:
                    return recyclablePage as InstantRidesTilePageView ?? UIRect.Create<InstantRidesTilePageView>();
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Despite the parameter name, callers pass tab ids; any id other than 0, 1 or 2 throws.
        /// </summary>
        private static UpcomingEventsTileTab MapPageIdToType(int pageId)
        {
            return pageId switch
            {
                0 => UpcomingEventsTileTab.Race,
                1 => UpcomingEventsTileTab.GroupRide,
                2 => UpcomingEventsTileTab.PacedRide,
                _ => throw new ArgumentOutOfRangeException(nameof(pageId), pageId, $"There is just {Enum.GetNames(typeof(UpcomingEventsTileTab)).Length} event types, and this tab button has id {pageId}")
            };
        }
        /// <summary>
        /// Has no case for tab 2, so it is called only for the race and group-ride tabs.
        /// </summary>
        private static EventType MapPageIdToEventType(int pageId)
        {
            return pageId switch
            {
                0 => EventType.Race,
                1 => EventType.GroupRide,
                _ => throw new ArgumentOutOfRangeException(nameof(pageId), pageId, $"There is just {Enum.GetNames(typeof(EventType)).Length} event types, and this tab button has id {pageId}")
            };
        }

        protected override void Navigation(UINavigation navigation, NavBox surroundings = null)
        {
            base.Navigation(navigation, surroundings);
            var (_, actionNode, _, _, pageHookNode, thisBox) = GetBaseNodes(navigation);
            // Links the top of this box upward to the action node, or to the page hook node when
            // there is no action node.
            thisBox.Top?.Up(actionNode ?? pageHookNode);
        }

        [CanBeNull]
        public override object AnalyticsContentId()
        {
            // Any failure, including an out-of-range tab, is logged and reported as an empty
            // string.
            try
            {
                switch (MapPageIdToType(CurrentTabId))
                {
                    case UpcomingEventsTileTab.Race:
                    case UpcomingEventsTileTab.GroupRide:
                        return (CurrentPage as EventDetailPageView)?.Controller.EventData?.Id;
                    case UpcomingEventsTileTab.PacedRide:
                        return (CurrentPage as InstantRidesTilePageView)?.Data?.Id;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                this.log.Warn(e, "Cannot obtain route info");
                return String.Empty;
            }
        }

        protected override string AnalyticsTabName(int tabId)
        {
            // Uses the tab type's enum name, so tab 1 reports "GroupRide".
            return MapPageIdToType(tabId).ToString();
        }
    }
}
