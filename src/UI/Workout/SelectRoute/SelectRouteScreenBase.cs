/*
 * Hosts the route picker. Awake attaches a SelectRouteScreenController. Initialize builds a
 * RoutesListView and connects its close, selection, search and load callbacks to that controller.
 * LayoutChildren stretches the list over the space under the top bar. ResetNavigation is the hook
 * the controller calls after each search or load; here it does nothing, so subclasses override it.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectRoute.Routes;
using UnityEngine;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Workout.SelectRoute {

    public class SelectRouteScreenBase : BaseWorkoutScreen {

        protected SelectRouteScreenController controller;
        protected RoutesListView routeListView;

        public override String DisplayName {
            get {
                return I18n.Workout.Get("workoutsSelectRouteLabel").ToUpper();
            }
        }

        /// <summary>
        /// Write-only and forwarded straight to the controller, so it can only be set after Awake
        /// has created the controller.
        /// </summary>
        public Action<RouteInfoData> RouteSelected {
            set {
                this.controller.RouteSelected = value;
            }
        }

        protected override void Awake() {
            base.Awake();

            this.controller = this.AddComponent<SelectRouteScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();

            this.CloseOnEscape = true;

            this.routeListView = UIRect.Create<RoutesListView>(this.transform, "routeListView");
            this.routeListView.CloseButtonClicked =  this.Close;
            this.routeListView.AllowsSelection = false;
            this.routeListView.RouteSelected = this.controller.SelectRoute;
            this.routeListView.Controller.SearchRoutesStarted = this.controller.OnSearchRoutesStarted;
            this.routeListView.Controller.SearchRoutesFinnished = this.controller.OnSearchRoutesFinished;
            this.routeListView.Controller.LoadRoutesStarted = this.controller.OnLoadRoutesStarted;
            this.routeListView.Controller.LoadRoutesFinished = this.controller.OnLoadRoutesFinished;
            GameObject.Destroy(routeListView.VerticalScrollBar.gameObject);
            // The controller's Start calls LoadRoutes through this reference, so it must be
            // assigned before that runs.
            this.controller.RouteListViewController = this.routeListView.Controller;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The list gets whatever height is left under the top bar. For example, a screen 1080
            // high with the top bar ending at 120 gives a list 960 high.
            routeListView.Size = new Vector2(Width, Height - this.topBar.Bottom);
            routeListView.Content.Width = Width;
            routeListView.Layout(0.5f, 0, 0.5f, 0, 0, this.topBar.Bottom, 0, 0);
        }

        public virtual void ResetNavigation() {
        }
    }
}
