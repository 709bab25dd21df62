/*
 * Forwards the route screen's actions to a categories controller and a route list controller, both
 * assigned by the screen during Initialize. Awake resolves the selection analytics through IoC and
 * names the crash-handler screen. Start looks up the owning screen, which SearchRoutesFinished and
 * SelectRoute need. Category loading, clearing, searching and sorting all go through
 * RouteListController.
 */
namespace Sydenor.UI.ChangeRoute
{
    using Sydenor.Backend.User.Settings;
    using Sydenor.UI.ChangeRoute.Categories;
    using Sydenor.UI.ChangeRoute.Routes;
    using Sydenor.UI.Common.Screens;
    using Sydenor.Backend.Route.Analytics;
    using Sydenor.Backend.Route.Messages;
    using Caliburn.Micro;

    /// <summary>
    /// A controller for the route selection screen.
    /// </summary>
    public class ChangeRouteScreenController : AppScreenController
    {
        ChangeRouteScreenBase screen;
        ICategoryRouteSelectionAnalytics categoryRouteSelectionAnalytics;

        public CategoriesViewController CategoriesController { get; set; }
        public RoutesListViewController RouteListController { get; set; }
        
        /// <summary>
        /// Read from the categories controller on each access instead of being stored here.
        /// </summary>
        public int SelectedCategoryId => CategoriesController.SelectedCategoryId;

        protected override void Awake()
        {
            base.Awake();
            categoryRouteSelectionAnalytics = IoC.Get<ICategoryRouteSelectionAnalytics>();
            SetCrashHandlerScreenName("route_selection");
        }

        protected override void Start()
        {
            base.Start();

            screen = this.GetScreen<ChangeRouteScreenBase>();
        }
        
        /// <summary>
        /// Selects the first category, loads its routes and returns its id so the caller can save
        /// it.
        /// </summary>
        public int SelectFirstCategory()
        {
            var result = CategoriesController.SelectFirstCategory();
            
            LoadRoutes();

            return result;
        }

        public void SaveSelectedCategoryId(int categoryId)
        {
            CategoriesController.SaveSelectedCategoryId(categoryId);
        }
        
        public void LoadRoutes()
        {
            LoadRoutes(SelectedCategoryId);
        }

        public void LoadRoutes(int categoryId)
        {
            RouteListController.LoadRoutes(categoryId);
        }

        /// <summary>
        /// Requests routes for category id -1, the value OnCategorySelected treats as "no
        /// category".
        /// </summary>
        public void ClearRoutes()
        {
            RouteListController.LoadRoutes(-1);
        }

        public void SearchRoutes(string text)
        {
            RouteListController.SearchRoutes(text);
        }

        public void SearchRoutesFinished()
        {
            // The label is shown only when the search produced zero routes.
            screen.RouteListView.ShowNoRoutesFoundLabel(RouteListController.RoutesCount == 0);
        }

        public void ChangeRouteOrder(RouteOrder order)
        {
            RouteListController.ChangeRouteOrder(order);
        }
        
        public void ChangeRouteOrderType(RouteOrderType orderType)
        {
            RouteListController.ChangeRouteOrderType(orderType);
        }

        /// <summary>
        /// Records the selection in analytics, noting whether it came from search mode. It then
        /// publishes a RouteSelectedMessage on the UI thread and closes the screen.
        /// </summary>
        public void SelectRoute(int routeId)
        {
            categoryRouteSelectionAnalytics.WithRouteId(routeId, RouteListController.IsInSearchMode);
            
            messenger.PublishOnUIThread(new RouteSelectedMessage(routeId, null, true));
            
            screen.Close();
        }
    }
}
