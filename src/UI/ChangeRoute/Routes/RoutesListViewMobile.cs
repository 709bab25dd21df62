/*
 * Mobile route grid using mobile route views at a smaller 200 by 150 size, which fits more columns
 * into a given width.
 */
using PeldaRia.UI;

namespace Sydenor.UI.ChangeRoute.Routes {

public class RoutesListViewMobile : RoutesListViewBase {

	protected override RouteViewBase GetRouteView() {
		return Create<RouteViewMobile>();
	}

	public override int RouteViewWidth  { get; } = 200;
	public override int RouteViewHeight { get; } = 150;

}
}
