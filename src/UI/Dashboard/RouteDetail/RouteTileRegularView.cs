/*
 * Regular route tile with a single Recommended tab ahead of the base class's My Route tab.
 * Recommended pages come one per entry of the controller's filtered recommendation list, while the
 * My Route tab has one page loaded for the user's selected route.
 */
using System;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Dashboard.Enums;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteTileRegularView : RouteTileView
    {
        protected override int DefaultTabId()
        {
            return (int) TabType.Recommended;
        }

        protected override int MyRouteTabId()
        {
            return (int) TabType.MyRoute;
        }

        protected override void InitTabButtons()
        {
            AddTabButton(I18n.Dashboard.Get("recommendedRouteTitleRecommended"));
        }

        /// <summary>
        /// Returning false means the page gets no data: with three recommendations, pages 0 to 2
        /// are filled and page 3 returns false; My Route fills only page 0.
        /// </summary>
        protected override bool SetPageData(TilePageView page, int tabId, int pageId)
        {
            var detailView = (RouteDetailView) page;
            switch ((TabType) tabId)
            {
                case TabType.Recommended:
                {
                    if (Controller.RecommendedRoutes.Count <= pageId)
                        return false;
                    detailView.UpdateData(Controller.RecommendedRoutes[pageId].Route);
                    break;
                }
                case TabType.MyRoute:
                {
                    if (pageId > 0)
                        return false;
                    UpdateMyRouteTab(detailView);
                    break;
                }
                default:
                    // Any tab id outside TabType throws instead of leaving the page empty.
                    throw new ArgumentOutOfRangeException(nameof(tabId), tabId, null);
            }
            return true;
        }

        public override string AnalyticsBaseInteractionId()
        {
            return "RouteRegularTile"; 
        }

        protected override string AnalyticsTabName(int tabId)
        {
            try
            {
                // The analytics tab name is the TabType member name; an id outside the enum gives
                // its number as text.
                var tabType = (TabType) tabId;
                return tabType.ToString();
            }
            catch (Exception e)
            {
                log.Warn(e, "Cast CurrentTabId: {0} to  TabType is not possible", tabId);
                return string.Empty;
            }
        }
    }
}
