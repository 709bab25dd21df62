/*
 * Desktop route grid filled with desktop route views at the default 284 by 188 size.
 */
using PeldaRia.UI;

namespace Sydenor.UI.ChangeRoute.Routes {

public class RoutesListViewDesktop : RoutesListViewBase {

	protected override RouteViewBase GetRouteView() {
		return Create<RouteViewDesktop>();
	}

}
}
