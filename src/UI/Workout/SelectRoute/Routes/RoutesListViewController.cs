/*
 * Drives RoutesListView from a component on the same object. It takes the route manager and the
 * current user from the IoC container. Search text shorter than three characters shows the default
 * category list, which the route manager caches. The first load shows null placeholders and waits
 * for a refresh message to deliver real data. Longer text starts a name search after a 0.5-second
 * pause counted down in Update. Every list sent to the view is first reduced to AR-capable routes,
 * keeping null placeholder entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Threading;
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    public class RoutesListViewController : ViewController,
        IHandle<RoutesInfoRefreshedMessage>
    {
        // MARK: - Constants
        private const int DefaultCategoryId = 36;
        private const float TimeoutDuration = 0.5f;
        private const int RouteSearchMinimumLength = 3;

        // MARK: - Variables
        private RouteManager routeManager;
        
        /// <summary>
        /// Starts empty, so the first typed text always counts as a change.
        /// </summary>
        private string actualText = "";
        
        private IReadOnlyList<RouteInfoData> routes;
        private Task<IReadOnlyList<RouteInfoData>> searchTask;
        
        /// <summary>
        /// textChanged stays set until a search actually starts. A change made while a search is
        /// running is picked up by SearchCheck once that search completes.
        /// </summary>
        private bool textChanged = false;
        private float timeout = 0.5f;

        private CancellationTokenSource searchCts;

        private UserData user;

        private RoutesListView view;
        
        private IReadOnlyList<RouteInfoData> cachedRoutes;

        // MARK: - Callbacks
        public Action SearchRoutesStarted { get; set; }
        public Action SearchRoutesFinnished { get; set; }
        public Action LoadRoutesStarted { get; set; }
        public Action LoadRoutesFinished { get; set; }

        // MARK: - Properties
        private bool IsSearching => searchTask != null && searchTask.IsCompleted == false;

        // MARK: - Methods
        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<RoutesListView>();
            routeManager = IoC.Get<RouteManager>();
            user = IoC.Get<IUserManager>().GetUser();
        }

        protected override void Start()
        {
            base.Start();
            
            view.UnitSystem = user.UnitSystem;
        }

        void Update()
        {
            // The debounce timer counts down each frame and stops at zero. SearchCheck runs every
            // frame.
            timeout = Mathf.Max(0, timeout - Time.deltaTime);
            
            SearchCheck();
        }

        /// <summary>
        /// A search starts only when the text changed, is at least three characters long, no search
        /// is in progress and the timer has run out.
        /// </summary>
        private void SearchCheck()
        {
            if (textChanged == false)
            {
                return;
            }

            if (actualText.Length < RouteSearchMinimumLength)
            {
                return;
            }

            if (IsSearching)
            {
                return;
            }

            if (timeout > 0f)
            {
                return;
            }

            textChanged = false;
            
            SearchRoutes();
        }
        
        /// <summary>
        /// Pressing Enter in the focused field skips the rest of the pause. SearchCheck's other
        /// conditions still apply.
        /// </summary>
        public void HeaderSearchEnterPressed(bool isFocused)
        {
            if (isFocused)
            {
                timeout = 0;
            }
        }

        /// <summary>
        /// Repeated identical text is ignored. Any real change cancels the running search. Example:
        /// typing "ab" reloads the default list at once, and the next key "abc" arms the 0.5-second
        /// timer.
        /// </summary>
        public void HeaderSearchTextChanged(string text)
        {
            if (string.Equals(actualText, text))
            {
                return;
            }

            actualText = text;
            textChanged = true;

            CancelSearch();
            
            if (actualText.Length < RouteSearchMinimumLength)
            {
                LoadRoutes();
                return;
            }

            timeout = TimeoutDuration;
        }
        
        /// <summary>
        /// The first time, the view gets a list of nulls sized by GetPlaceholderCount and shows
        /// fading skeleton cards. The real routes come later through Handle. After that, the cached
        /// list is shown directly.
        /// </summary>
        public void LoadRoutes()
        {
            bool isFirstTime;
            cachedRoutes = routeManager.GetRoutesInfo(DefaultCategoryId, out isFirstTime);

            if (isFirstTime)
            {
                int count = GetPlaceholderCount();

                routes = new RouteInfoData[count];

                LoadRoutesStarted?.Invoke();
            }
            else
            {
                routes = cachedRoutes;
            }

            UpdateView();
        }

        /// <summary>
        /// Uses the same length threshold as HeaderSearchTextChanged, so a retry repeats whichever
        /// request the current text implies.
        /// </summary>
        public void Retry()
        {
            if (actualText.Length >= RouteSearchMinimumLength)
            {
                SearchRoutes();
            }
            else
            {
                LoadRoutes();
            }
        }

        private void UpdateView()
        {
            IReadOnlyList<RouteInfoData> availableRoutes = null;

            // Null routes are passed through unchanged, so the view shows its error state. Null
            // entries pass the filter so placeholders survive.
            if (routes != null)
            {
                availableRoutes = routes.Where(r => r == null || r.IsAr)
                    .ToList();
            }

            view.UpdateView(availableRoutes);
        }

        private void SearchRoutes()
        {
            SearchRoutesAsync().AsyncCall();
        }

        private async Task SearchRoutesAsync()
        {
            if (IsSearching)
            {
                return;
            }

            SearchRoutesStarted?.Invoke();

            // The text is captured before awaiting. Results are applied only if the search text is
            // still the same afterwards, so results for older text are dropped.
            var text = actualText;

            var filter = new RouteSearchFilter
            {
                Name = text,
                SupportsAr = true
            };
            
            searchCts = new CancellationTokenSource();
            
            // The task is stored before awaiting, so IsSearching stays true for the whole search
            // and SearchCheck cannot start a second one.
            this.searchTask = routeManager.SearchRoutes(filter, searchCts.Token);

            var routes = await searchTask;
            
            searchCts?.Dispose();
            searchCts = null;

            if (IsDestroyed)
            {
                return;
            }

            SearchRoutesFinnished?.Invoke();

            if (string.Equals(text, actualText))
            {
                this.routes = routes;

                UpdateView();
            }
        }

        private void CancelSearch()
        {
            searchCts?.Cancel();
        }

        /// <summary>
        /// One full row plus one card short of a second. For example, 4 columns give 7
        /// placeholders, whose alpha fades with their index.
        /// </summary>
        private int GetPlaceholderCount()
        {
            var columnCount = view.GetRouteColumnCount();

            return columnCount * 2 - 1;
        }

        /// <summary>
        /// Ignores messages after destruction or for other categories.
        /// </summary>
        void IHandle<RoutesInfoRefreshedMessage>.Handle(RoutesInfoRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            if (DefaultCategoryId != message.CategoryId)
            {
                return;
            }

            // While a name search is active, only the cache is refreshed and the shown results stay.
            if (actualText.Length >= RouteSearchMinimumLength)
            {
                if (message.RoutesInfo != null)
                {
                    cachedRoutes = message.RoutesInfo;
                }

                LoadRoutesFinished?.Invoke();
                return;
            }

            // A refresh without data keeps showing a non-empty cached list. With no cache, routes
            // become null and the view shows its retry error.
            if (message.RoutesInfo == null)
            {
                if (cachedRoutes == null || cachedRoutes.Count == 0)
                {
                    routes = null;
                }
                else
                {
                    routes = cachedRoutes;
                }
            }
            else
            {
                cachedRoutes = message.RoutesInfo;
                routes = cachedRoutes;
            }
            
            LoadRoutesFinished?.Invoke();

            UpdateView();
        }
    }
}
