/*
 * Mobile variant that creates the mobile route list view and uses a vertical gap of 15 instead of
 * 36.
 */
namespace Sydenor.UI.ChangeRoute
{
    using Sydenor.UI.ChangeRoute.Routes;
    using UnityEngine;
    using UnityEngine.Events;
    using PeldaRia.UI;
    using Sydenor.UI.Common;
    using Node = Sydenor.UI.Common.Navigation.Node;
    using Sydenor.UI.Common.Navigation;

    public class ChangeRouteScreenMobile : ChangeRouteScreenBase
    {
        protected override RoutesListViewBase GetRouteListView()
        {
            return UIRect.Create<RoutesListViewMobile>(transform, "RouteListView");
        }

        protected override int VerticalSpace { get; } = 15;
    }
}
