/*
 * Trial route tile whose three duration tabs each page through the fixed trial route list for
 * their RouteSelectionType, with the base class's My Route tab mapped to the Custom selection
 * type. Tab ids are read as RouteSelectionType values, both to pick routes and to name tabs for
 * analytics.
 */
using System;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Dashboard.Enums;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteTileTrialView : RouteTileView
    {
        private const string ShortRoutesIconPath = "Images/Icons/Duration1530";
        private const string MediumRoutesIconPath = "Images/Icons/Duration3060";
        private const string LongRoutesIconPath = "Images/Icons/Duration60";

        protected override int DefaultTabId()
        {
            return (int) RouteSelectionType.TrialShort;
        }

        protected override int MyRouteTabId()
        {
            return (int) RouteSelectionType.Custom;
        }

        protected override void InitTabButtons()
        {
            // Each duration tab gets a localized label and an icon from the Images/Icons
            // resources; the base class adds My Route after these.
            AddTabButton(I18n.Dashboard.Get("lessThan30min"), ShortRoutesIconPath);
            AddTabButton(I18n.Dashboard.Get("between30and60min"), MediumRoutesIconPath);
            AddTabButton(I18n.Dashboard.Get("moreThan60min"), LongRoutesIconPath);
        }
        
        protected override bool SetPageData(TilePageView page, int tabId, int pageId)
        {
            var detailView = (RouteDetailView) page;
            var selectionType = (RouteSelectionType)tabId;

            // Custom stands for the My Route tab, which has only page 0 and shows the user's
            // selected route.
            if (selectionType == RouteSelectionType.Custom)
            {
                if (pageId > 0)
                    return false;
                UpdateMyRouteTab(detailView);
                return true;
            }

            // Any other tab indexes the controller's trial routes for that selection type by page
            // number.
            var route = Controller.GetTrialRoute(selectionType, pageId);
            
            
            // A null route, as for a page index past the end of the trial list, leaves the page
            // without data.
            if (route == null)
                return false;
            detailView.UpdateData(route);
            return true;
        }

        public override string AnalyticsBaseInteractionId()
        {
            return "RouteTrialTile";
        }

        protected override string AnalyticsTabName(int tabId)
        {
            try
            {
                // The analytics tab name is the RouteSelectionType member name; an id outside the
                // enum gives its number as text.
                var routeSelectionType = (RouteSelectionType) tabId;
                return routeSelectionType.ToString();
            }
            catch (Exception e)
            {
                log.Warn(e, "Cast CurrentTabId: {0} to  RouteSelectionType is not possible", tabId);
                return string.Empty;
            }
        }
    }
}
