/*
 * Drives the route picker screen. It starts the route load on Start, and it passes a chosen route
 * to RouteSelected before closing the screen. It tracks search and load with separate flags, so
 * the activity indicator stays up while either one runs. After each search or load ends, it asks
 * the screen to reset its navigation.
 */
using System;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.SelectRoute.Routes;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute {

    public class SelectRouteScreenController : AppScreenController {

        public RoutesListViewController RouteListViewController { get; set; }
        public Action<RouteInfoData> RouteSelected;

        private SelectRouteScreenBase screen;

        private bool isSearchingRoutes;
        private bool isLoadingRoutes;

        protected override void Awake() {
            base.Awake();
            this.screen = this.GetScreen<SelectRouteScreenBase>();
        }

        protected override void Start() {
            base.Start();
            this.LoadRoutes();
        }

        public void LoadRoutes() {
            this.RouteListViewController.LoadRoutes();
        }

        /// <summary>
        /// The callback runs before Close, and it is skipped when none was set.
        /// </summary>
        public void SelectRoute(RouteInfoData route) {
            this.RouteSelected?.Invoke(route);
            this.screen.Close();
        }

        public void OnSearchRoutesStarted() {
            this.isSearchingRoutes = true;
            CheckLoadingIndicator();
        }

        public void OnSearchRoutesFinished() {
            this.isSearchingRoutes = false;
            CheckLoadingIndicator();
            this.screen.ResetNavigation();
        }

        public void OnLoadRoutesStarted() {
            this.isLoadingRoutes = true;
            CheckLoadingIndicator();
        }

        public void OnLoadRoutesFinished() {
            this.isLoadingRoutes = false;
            CheckLoadingIndicator();
            this.screen.ResetNavigation();
        }

        /// <summary>
        /// Either flag keeps the indicator visible. If the load finishes while a search is still
        /// running, isSearchingRoutes is still true, so the indicator stays.
        /// </summary>
        private void CheckLoadingIndicator() {
            if (this.isSearchingRoutes || this.isLoadingRoutes) {
                this.screen.ShowActivityIndicator();
            } else {
                this.screen.HideActivityIndicator();
            }
        }
    }
}
