/*
 * Concrete controller for the route detail view: it reads the user's unit system on each update,
 * shows new route info at once with the waiting indicator on, and turns the indicator off when
 * detail data arrives. On each poll from the base class it passes download status and progress to
 * the view.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.User;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Video;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend.Route;

namespace Sydenor.UI.Common.Route
{
    [Obsolete("Use Dashboard/RouteDetail/RouteDetailView instead.")]
    public class RouteDetailViewController : RouteDetailViewControllerBase
    {
        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
        }


        public override void SetInfoData(RouteInfoData newRouteInfo)
        {
            // Null info is ignored: the indicator, the stored route and the view stay as they
            // were.
            if (newRouteInfo == null)
            {
                return;
            }

            UnitSystem unitSystem = userManager.GetUser().UnitSystem;

            // Clearing the detail first means a newly selected route never shows the previous
            // route's record next to fresh info.
            if (newRouteInfo.Id != routeInfo?.Id)
            {
                view.UpdateView((RouteDetailData)null, unitSystem);
            }

            routeInfo = newRouteInfo;

            view.SetWaitingIndicator(true);
            view.UpdateView(newRouteInfo, unitSystem);
        }

        public override void SetDetailData(RouteDetailData routeDetail)
        {
            // The indicator is turned off first, so a null result still ends the wait while
            // leaving the shown route in place.
            view.SetWaitingIndicator(false);

            if (routeDetail == null)
            {
                return;
            }

            // The detail's embedded info replaces the stored route, which later download calls
            // use.
            routeInfo = routeDetail.RouteInfo;

            view.UpdateView(routeDetail, userManager.GetUser().UnitSystem);
        }

        protected override void UpdateVideoDownload()
        {
            view.UpdateDownloadStatus(GetVideoDownloadStatus());
            view.UpdateDownloadProgress((float)GetVideoDownloadProgress().Value);
        }

    }
}
