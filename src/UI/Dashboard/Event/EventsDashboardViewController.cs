/*
 * Drives an events dashboard with three lists (current, the user's own, upcoming). Before loading,
 * it makes sure server time is synchronized, then fills the lists from the API through a cache
 * whose in-memory side is the eventData dictionary. That dictionary is the single shared store:
 * API loads, registration and unregistration all write to it, and SetSearch reads it to filter and
 * sort what each list view shows. Selecting an event fills the detail and route panels. The action
 * button then registers, unregisters, or, close to start, registers and hands over to the training
 * screen. Start must run before any load, because it creates the list data sources and sets the
 * prepared flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Factories;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventsDashboardViewController : ViewController, IHandle<RouteDetailRefreshedMessage>, IHandle, IHandle<UserSettingsChangedMessage>
    {
        public static readonly TimeSpan DebugSyncSpan = TimeSpan.FromSeconds(10);

        /// <summary>
        /// With AlwaysRefreshFromApi set, cached lists expire after 10 seconds; otherwise they
        /// expire after 5 minutes.
        /// </summary>
        private static readonly TimeSpan CacheExpirationSpan = AppConfig.AlwaysRefreshFromApi
                                                                   ? DebugSyncSpan
                                                                   : TimeSpan.FromMinutes(5);

        /// <summary>
        /// Holds exactly these three keys, and no code here adds or removes one. The keys'
        /// enumeration order also serves as the page index used by NextEventFilter,
        /// PreviousEventFilter and SelectEventFilter.
        /// </summary>
        private readonly Dictionary<EventsListFilter, List<EventData>> eventData =
            new Dictionary<EventsListFilter, List<EventData>>
            {
                { EventsListFilter.Current, new List<EventData>() },
                { EventsListFilter.My, new List<EventData>() },
                { EventsListFilter.Upcoming, new List<EventData>() }
            };

        private EventManager eventManager;

        private EventsListFilter currentFilter;
        private string currentSearch;
        /// <summary>
        /// Built in Awake with LoadFromMemory as the in-memory reader and LoadEventsFromApi as the
        /// fetcher. ReloadEvents and SelectRegisterLaunch ask it whether a filter has expired
        /// before fetching.
        /// </summary>
        private CacheSync<EventsListFilter, List<EventData>> eventCache;
        private EventOrder order;

        private EventOrderType orderType;
        private bool prepared;

        private RouteManager routeManager;
        private MySydenorUris mySydenorUris;
        private SydenorComUrlProvider urlProvider;
        private UIFlashMessage ntpSyncFailedFlashMessage;
        /// <summary>
        /// Holds the token of the current register or unregister attempt; it is reset to
        /// CancellationToken.None when the attempt's source is released.
        /// </summary>
        private CancellationToken startCancellationToken;

        private CancellationTokenSource startCancellationTokenSource;
        private IUserManager userManager;

        private EventsDashboardViewBase View { get; set; }
        private RouteDetailViewControllerBase RouteDetailController => View.RouteDetailView.Controller;

        [Obsolete("Not obsolete, but wrong use, see https://wiki.example/spaces/CVTKB/pages/1110016028/UI")]
        public DashboardScreenController DashboardController { get; set; }
        public EventData SelectedEvent { get; private set; }

        /// <summary>
        /// Calls GetUser on every access rather than keeping a copy, so each use reads what the
        /// user manager currently returns.
        /// </summary>
        private UserData loggedUser => userManager.GetUser();

        public int LoggedUserId => loggedUser.Id;

        public DateTime ServerTimeUtc => eventManager.ServerTimeUtc;

        protected override void Awake()
        {
            base.Awake();

            View = GetComponent<EventsDashboardViewBase>();
            eventManager = IoC.Get<EventManager>();
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
            mySydenorUris = IoC.Get<MySydenorUris>();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            // The cache is created here and not at field initialization because its fetch callback
            // needs the eventManager resolved just above.
            eventCache = new CacheSync<EventsListFilter, List<EventData>>(
                                                                          LoadFromMemory,
                                                                          LoadEventsFromApi,
                                                                          CacheExpirationSpan);
        }

        private List<EventData> LoadFromMemory(EventsListFilter filter) => eventData[filter];

        protected override void Start()
        {
            base.Start();

            // Each list gets its own data source built from the user id and unit system as they
            // are at Start. SelectRegisterLaunch waits for these three assignments before it
            // reloads anything.
            View.CurrentEventsList.DataSource = new EventsDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            View.MyEventsList.DataSource = new EventsDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            View.UpcomingEventsList.DataSource = new EventsDataSource(loggedUser.Id, this, loggedUser.UnitSystem);

            UIButton watchButton = View.EventDetailView.WatchButton;
            // The button stays disabled while the watch request is awaited, which blocks repeated
            // clicks. It is re-enabled only if it still exists after the await.
            watchButton.OnClick.AddListener(async () =>
                                            {
                                                if (SelectedEvent == null)
                                                {
                                                    return;
                                                }

                                                watchButton.Interactable = false;
                                                await DashboardController.StartWatching(SelectedEvent);

                                                if (!watchButton.IsDestroyed())
                                                {
                                                    watchButton.Interactable = true;
                                                }
                                            });

            // Set before the first SynchronizeTimeOrLoad call, so calls made before Start (for
            // example a retry) return early instead of touching unset data sources.
            prepared = true;
            
            SynchronizeTimeOrLoad();
        }

        /// <summary>
        /// Entry point for loading. When server time is already synchronized it reloads the current
        /// filter; otherwise it shows the waiting state, subscribes to the one-shot completion
        /// event and starts synchronization. It is also the retry action of the failure flash
        /// message, so it hides any old message first.
        /// </summary>
        public void SynchronizeTimeOrLoad()
        {
            if (IsDestroyed || View.IsDestroyed() || !isActiveAndEnabled || !prepared)
            {
                return;
            }

            HideNtpSyncFailedMessage();

            if (eventManager.ServerTimeSynchronized)
            {
                ReloadEvents();
            }
            else
            {
                View.SetWaiting(true);
                eventManager.ServerTimeSynchronizationFinished += EventManagerServerTimeSynchronizationFinished;
                eventManager.StartServerTimeSynchronization();
            }
        }

        private void EventManagerServerTimeSynchronizationFinished(object sender, bool syncSuccess)
        {
            // Unsubscribes first so the handler runs once per synchronization started by
            // SynchronizeTimeOrLoad, and so a retry does not add a second subscription.
            eventManager.ServerTimeSynchronizationFinished -= EventManagerServerTimeSynchronizationFinished;

            if (IsDestroyed || View.IsDestroyed())
            {
                return;
            }

            View.SetWaiting(false);

            if (syncSuccess)
            {
                // On success this re-enters SynchronizeTimeOrLoad, which now takes the
                // ReloadEvents branch because time is synchronized.
                SynchronizeTimeOrLoad();
            }
            else
            {
                ShowSyncFailedFlashMessage();
            }
        }

        private void ShowSyncFailedFlashMessage()
        {
            // Creates a new message only when none is showing, so repeated failures do not stack
            // several warnings.
            if (ntpSyncFailedFlashMessage == null || ntpSyncFailedFlashMessage.Hidden)
            {
                ntpSyncFailedFlashMessage = FlashMessageFactory.CreateActionMessage(
                    I18n.Other.Get("netMultiplayerConnectionFail"),
                    I18n.Other.Get("netMultiplayerRetry"),
                    SynchronizeTimeOrLoad,
                    FlashMessageLocation.Bottom);
                ntpSyncFailedFlashMessage.Type = FlashMessageType.Warning;
                ntpSyncFailedFlashMessage.Show();
            }
        }

        private void HideNtpSyncFailedMessage()
        {
            if (ntpSyncFailedFlashMessage != null)
            {
                ntpSyncFailedFlashMessage.Hide();
                ntpSyncFailedFlashMessage = null;
            }
        }

        /// <summary>
        /// Loads the given filters, or only the current one when none are given. Cached data is
        /// rendered at once through UpdateEvents, and expired filters are then fetched one after
        /// another. Example: on the My page with only My expired, the list first shows the stored
        /// My events, then shows them again after the single fetch.
        /// </summary>
        private async void ReloadEvents(EventsListFilter[] forceReloadList = null)
        {
            if (forceReloadList == null)
            {
                forceReloadList = new[] { currentFilter };
            }

            // Expiry is read before any fetch starts, so the result reflects the cache state at
            // the moment of the call.
            bool needsReload = forceReloadList.Select(a => eventCache.IsExpired(a)).Any(a => a);

            UpdateEvents();

            if (needsReload)
            {
                View.SetWaiting(true);
                foreach (EventsListFilter filter in forceReloadList)
                {
                    await eventCache.GetFreshAsync(filter, CancellationToken.None);
                }

                // The object may have been destroyed or disabled during the awaits, so nothing in
                // the view is touched after that.
                if (View.IsDestroyed() || !isActiveAndEnabled)
                {
                    return;
                }

                // While synchronization is still pending the waiting state is left on, and
                // EventManagerServerTimeSynchronizationFinished clears it later.
                if (eventManager.ServerTimeSynchronized)
                {
                    View.SetWaiting(false);
                }

                // A re-render is needed only when the visible page's data was among those fetched.
                // SelectRegisterLaunch, for example, reloads My and Upcoming while another page
                // may be showing.
                if (forceReloadList.Contains(currentFilter))
                {
                    UpdateEvents();
                }
            }
            else
            {
                View.SetWaiting(false);
            }
        }

        /// <summary>
        /// Fetch callback of the cache. It replaces the dictionary entry so later memory reads and
        /// SetSearch see the new list. A null API result becomes an empty list. On any exception it
        /// logs and returns an empty list without touching the stored entry, so the previous events
        /// stay in memory.
        /// </summary>
        private async Task<List<EventData>> LoadEventsFromApi(EventsListFilter filterType, CancellationToken token)
        {
            try
            {
                var filter = ApiOnlineRaceStatusHelper.CreateFilterFor(filterType, true);
                List<EventData> data = await eventManager.GetEventsFromApi(filter, token) ?? new List<EventData>();

                eventData[filterType] = data;
                return data;
            }
            catch (Exception e)
            {
                log.Warn("Error when getting race list", e);
                return new List<EventData>();
            }
        }

        /// <summary>
        /// Refreshes the selected event against current data, then rebuilds all three lists. The
        /// focused item id is captured before SetSearch replaces list data, so the next-frame
        /// coroutine can find and refocus the same event.
        /// </summary>
        private void UpdateEvents()
        {
            UpdateSelectedEvent();
            // The as-cast yields null when the dashboard view is not the desktop variant;
            // scrolling still happens then, but focus restoration is skipped.
            DashboardScreenDesktop dashboardScreenDesktop = (DashboardController.View as DashboardScreenDesktop);
            int lastFocusedEventItemId = GetLastFocusedEventItemId(dashboardScreenDesktop);

            SetSearch(currentSearch);

            StartCoroutine(ScrollAndUpdateNavigationInNextFrame(dashboardScreenDesktop, lastFocusedEventItemId));
        }

        /// <summary>
        /// Returns the id of the event list item that holds the current navigation selection, or -1
        /// when there is no desktop view, no selection, or the selection is not inside an
        /// EventListItemView.
        /// </summary>
        private static int GetLastFocusedEventItemId(DashboardScreenDesktop dashboardScreenDesktop)
        {
            int lastFocusedEventItemId = -1;
            if (dashboardScreenDesktop != null)
            {
                UIRect currentNavigationRect = dashboardScreenDesktop.Navigation.Selected?.Rect;
                EventListItemView listItemView = currentNavigationRect != null ? currentNavigationRect.GetComponentInParent<EventListItemView>() : null;
                lastFocusedEventItemId = listItemView != null ? listItemView.Id : -1;
            }
            
            return lastFocusedEventItemId;
        }

        private IEnumerator ScrollAndUpdateNavigationInNextFrame(DashboardScreenDesktop dashboardScreenDesktop, int focusedEventId)
        {
            // Waits one frame so the list views have processed the data just assigned before they
            // are searched and scrolled.
            yield return null;

            OnlineRacesListView onlineRacesListView = (OnlineRacesListView)View.ListsPageView.GetCurrentPage();
            // IndexOf returns -1 when the previously focused event is no longer in the visible
            // page's data, for example after a search removed it; scrolling and reselection are
            // then skipped.
            int indexOfFocusedEvent = onlineRacesListView.Controller.Data.Select(data => data.Id).IndexOf(focusedEventId);
            if (indexOfFocusedEvent > -1)
            {
                // Lists here use a single section, so the path is section 0 at the found row.
                ListViewPath indexPath = new ListViewPath(0, indexOfFocusedEvent);
                onlineRacesListView.ScrollToPath(indexPath, 0.5f, false);
            }
            
            if (dashboardScreenDesktop != null)
            {
                UpdateNavigationTopology();
                if (indexOfFocusedEvent > -1 && EventSystem.current != null)
                {
                    ListViewPath indexPath = new ListViewPath(0, indexOfFocusedEvent);
                    // The item is looked up through GetVisibleItem after the scroll; if it is not
                    // returned, the null-conditional chain passes null to the event system.
                    EventSystem.current.SetSelectedGameObject(onlineRacesListView.GetVisibleItem(indexPath)?.SelectableComponent.gameObject);
                } 
            }
        }

        public async void CreateEvent()
        {
            UIUtils.OpenUrl(await mySydenorUris.GetUrlForCreateOnlineRace());
        }

        public void ActionButtonClicked()
        {
            ActionButtonClickedInternal(null);
        }

        /// <summary>
        /// Shared by the button (no password, toggle allowed), the password dialog (entered
        /// password) and SelectRegisterLaunch (toggle off, so an already registered user is not
        /// unregistered). The training screen check runs only when the register step reports the
        /// event is ready to start.
        /// </summary>
        private async void ActionButtonClickedInternal(string password, bool toggleRegistration = true)
        {
            if (SelectedEvent == null)
            {
                return;
            }

            View.ActionButton.Interactable = false;
            try
            {
                if (!await CheckAndPerformRegisterAction(password, toggleRegistration))
                {
                    return;
                }
                await DashboardController.CheckAndShowTrainingScreen(SelectedEvent);
            }
            finally
            {
                // Runs on every exit path, including early returns and exceptions, so the button
                // is never left disabled while the view exists.
                if (!View.IsDestroyed())
                {
                    View.ActionButton.Interactable = true;
                    View.ReloadData();
                }
            }
        }

        /// <summary>
        /// Returns true only when the event is entering or starts within 90 seconds; in that case
        /// the user is registered if needed and the caller proceeds. Any other state toggles
        /// registration and returns false. Every failure is turned into a message or log entry and
        /// false, and the progress overlay is always hidden at the end.
        /// </summary>
        private async Task<bool> CheckAndPerformRegisterAction(string password, bool toggleRegistration = true)
        {
            // Each attempt gets a fresh source that cancels itself after 60 seconds. CancelStart,
            // wired to the progress overlay, cancels the same source early.
            startCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            startCancellationToken = startCancellationTokenSource.Token;

            try
            {
                await SyncTimeIfNeeded(startCancellationToken);

                // A negative difference means the start has passed, which also counts as under 90.
                // Example: start 12:00:00 and server time 11:58:40 gives 80 seconds, so the launch
                // path is taken.
                if (SelectedEvent.Status == EventStatus.Entering || SelectedEvent.StartTimeUtc.Subtract(eventManager.ServerTimeUtc).TotalSeconds < 90)
                {
                    if (!SelectedEvent.IsUserRegistered(LoggedUserId))
                    {
                        await RegisterToEvent(startCancellationToken, password);
                    }

                    return true;
                }

                if (!SelectedEvent.IsUserRegistered(LoggedUserId))
                {
                    await RegisterToEvent(startCancellationToken, password);
                }
                else if (toggleRegistration)
                {
                    await UnregisterFromEvent(startCancellationToken);
                }

                return false;
            }
            catch (PasswordRequiredException)
            {
                // Re-runs the whole action with the entered password. Because toggleRegistration
                // takes its default here, a retried click behaves like the original button press.
                DashboardController.ShowEventPasswordDialog().SubmitPasswordAction = pwd => ActionButtonClickedInternal(pwd);
                return false;
            }
            catch (EnterTrainingOrWatchException e)
            {
                FlashMessageFactory.CreateError(e.LocalizedDescription).Show();
                return false;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (ApiErrorException e)
            {
                FlashMessageFactory.CreateError(e.Message).Show();
                return false;
            }
            catch (Exception e)
            {
                log.Warn(e, "Online race action button error: " + e.Message);
                return false;
            }
            finally
            {
                // Releasing here ensures that after the attempt a CancelStart call finds no source
                // and does nothing.
                ReleaseStartCancellationTokenSource();

                DashboardController.HideProgress();
                if (!View.IsDestroyed())
                {
                    // Reselects the event from the stored lists so the detail panel reflects the
                    // RacerIds change just made.
                    UpdateSelectedEvent();
                }
            }
        }

        private void ReleaseStartCancellationTokenSource()
        {
            log.Info("Releasing token");
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Checks run in this order: late start, then missing password, then registration mode, so
        /// a late event fails before asking for a password. Example: AllowedLateStartSeconds 120,
        /// start 12:00:00 and server time 12:03:00 gives 180 &gt; 120, so it throws.
        /// </summary>
        private async Task RegisterToEvent(CancellationToken cancellationToken, string password = null)
        {
            if ((eventManager.ServerTimeUtc - SelectedEvent.StartTimeUtc).TotalSeconds > SelectedEvent.AllowedLateStartSeconds)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailedLateStart, $"Late start not allowed {SelectedEvent.AllowedLateStartSeconds} after race start",
                                                        I18n.Dashboard.Get("onlineRaceLateStartNotAllowedErrorMessage"));
            }

            if (SelectedEvent.PasswordRequired && password == null)
            {
                throw new PasswordRequiredException();
            }

            if (SelectedEvent.IsInAppRegistrationPossible())
            {
                DashboardController.ShowProgress(CancelStart);
                DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceRegisteringProgressLabel"));
                await eventManager.Register(SelectedEvent, password, cancellationToken);
                // Observes a cancel requested during the await even if the registration call
                // itself completed, so local state is left unchanged in that case.
                cancellationToken.ThrowIfCancellationRequested();

                // The local updates mirror the server change without a reload. The guards keep the
                // user id and the My entry from being duplicated when registration is repeated.
                if (!SelectedEvent.RacerIds.Contains(loggedUser.Id))
                {
                    SelectedEvent.RacerIds.Add(loggedUser.Id);
                }

                List<EventData> list = this.eventData[EventsListFilter.My];
                if (!list.Exists(eventData => eventData.Id == SelectedEvent.Id))
                {
                    list.Add(SelectedEvent);
                }

                if (!View.IsDestroyed() && SelectedEvent != null)
                {
                    View.MyEventsList.Controller.AddItem(SelectedEvent);
                }
            }
            else
            {
                // With no external browser available, the user gets a localized message instead of
                // a URL that cannot open.
                if (!AppConfig.CanUseExternalBrowser)
                {
                    throw new EnterTrainingOrWatchException(FailReason.TvOsNoWeb,
                                                            $"Race {SelectedEvent.Name} needs external registration, web not supported on tvOS",
                                                            I18n.Dashboard.Get("tvOsOnlineRaceExternalRegistrationMessage", SelectedEvent.Name));
                }

                UIUtils.OpenUrl(SelectedEvent.ExternalRegistrationUrl);
            }
        }

        /// <summary>
        /// Mirror of the in-app part of RegisterToEvent. Events registered externally return
        /// without doing anything, because there is nothing to undo in the app.
        /// </summary>
        private async Task UnregisterFromEvent(CancellationToken cancellationToken)
        {
            if (!SelectedEvent.IsInAppRegistrationPossible())
            {
                return;
            }

            DashboardController.ShowProgress(CancelStart);
            DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceCancelingRegistrationProgressLabel"));
            await eventManager.Unregister(SelectedEvent, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            SelectedEvent.RacerIds.Remove(loggedUser.Id);
            // Removes by id rather than by reference, because the My list may hold a different
            // instance of the same event.
            eventData[EventsListFilter.My].RemoveAll(race => race.Id == SelectedEvent.Id);

            if (!View.IsDestroyed() && SelectedEvent != null)
            {
                View.MyEventsList.Controller.RemoveItem(SelectedEvent);
            }
        }

        /// <summary>
        /// Does nothing when time is already synchronized. Otherwise it awaits a synchronization
        /// behind the progress overlay and throws EnterTrainingOrWatchException if time is still
        /// not synchronized, so start-time comparisons never use unsynchronized server time.
        /// </summary>
        private async Task SyncTimeIfNeeded(CancellationToken cancellationToken)
        {
            if (eventManager.ServerTimeSynchronized)
            {
                return;
            }

            HideNtpSyncFailedMessage();

            DashboardController.ShowProgress(CancelStart);
            DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceSynchronizingTimeProgressLabel"));
            await eventManager.SynchronizeServerTimeAsync();
            cancellationToken.ThrowIfCancellationRequested();

            if (!eventManager.ServerTimeSynchronized)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed, "Server time not synchronized.",
                                                        I18n.Other.Get("netMultiplayerConnectionFail"));
            }
        }

        private void CancelStart()
        {
            startCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// After the lists have been refreshed, the selection is re-resolved by id so it points at
        /// the instance now stored. If the id is gone, SelectedEvent becomes null and the detail
        /// panel is left as it was.
        /// </summary>
        private void UpdateSelectedEvent()
        {
            View.CurrentEventsList.UpdateVisibleItems();
            View.MyEventsList.UpdateVisibleItems();
            View.UpcomingEventsList.UpdateVisibleItems();
            if (SelectedEvent != null)
            {
                SelectedEvent = GetEvent(SelectedEvent.Id);
            }

            if (SelectedEvent != null)
            {
                SelectedEventChanged(SelectedEvent);
            }
        }

        private EventData GetEvent(int id)
        {
            // Searches Current, My and Upcoming together and returns the first match, since the
            // same event id can appear in more than one list.
            return eventData.SelectMany(kv => kv.Value).FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// Registered events always come first, whatever the chosen order. Within each group the
        /// events are ordered by start ticks or distance, ascending or descending, with exclusive
        /// events first on ties. Example: unregistered events at 10:00 and 11:00 and a registered
        /// one at 12:00, ascending by start time, give 12:00, 10:00, 11:00.
        /// </summary>
        private List<EventData> OrderList(List<EventData> list)
        {
            int RegisteredFilter(EventData r)
            {
                return r.IsUserRegistered(LoggedUserId) ? 1 : 0;
            }

            int ExclusiveFilter(EventData r)
            {
                return r.IsExclusive ? 1 : 0;
            }

            double Filter(EventData r)
            {
                return orderType switch
                       {
                           EventOrderType.StartTime => r.StartTimeUtc.Ticks,
                           _                   => r.Distance
                       };
            }

            return order switch
                   {
                       EventOrder.Descending =>
                           list.OrderByDescending(RegisteredFilter).ThenByDescending(Filter).ThenByDescending(ExclusiveFilter)
                               .ToList(), // Even if list is from server, nothing work correctly without this sorting
                       _ => list.OrderByDescending(RegisteredFilter).ThenBy(Filter).ThenByDescending(ExclusiveFilter).ToList()
                   };
        }

        /// <summary>
        /// Re-applies through SetSearch so the active keyword still filters the reordered lists.
        /// </summary>
        public void SetOrder(EventOrder order)
        {
            this.order = order;
            SetSearch(currentSearch);
        }

        public void SetOrderType(EventOrderType orderType)
        {
            this.orderType = orderType;
            SetSearch(currentSearch);
        }

        /// <summary>
        /// Filters all three lists with a case-insensitive substring match on the name. A null or
        /// empty keyword shows everything. The keyword is stored first so reloads and order changes
        /// reuse it.
        /// </summary>
        public void SetSearch(string keyword)
        {
            currentSearch = keyword;
            if (string.IsNullOrEmpty(keyword))
            {
                View.CurrentEventsList.Controller.Data = OrderList(eventData[EventsListFilter.Current]);
                View.MyEventsList.Controller.Data = OrderList(eventData[EventsListFilter.My]);
                View.UpcomingEventsList.Controller.Data = OrderList(eventData[EventsListFilter.Upcoming]);
            }
            else
            {
                View.CurrentEventsList.Controller.Data =
                    OrderList(eventData[EventsListFilter.Current].Where(r => r.Name.ToLower().Contains(keyword.ToLower()))
                                                                 .ToList());
                View.MyEventsList.Controller.Data =
                    OrderList(eventData[EventsListFilter.My].Where(r => r.Name.ToLower().Contains(keyword.ToLower()))
                                                            .ToList());
                View.UpcomingEventsList.Controller.Data =
                    OrderList(eventData[EventsListFilter.Upcoming].Where(r => r.Name.ToLower().Contains(keyword.ToLower()))
                                                                  .ToList());
            }
        }

        /// <summary>
        /// Moves one page forward and stops at the last of the three keys. Example: at index 2, 2 +
        /// 1 = 3 clamps back to 2, so the filter stays on the last page. If the current filter is
        /// not among the keys, IndexOf gives -1 and the result is index 0.
        /// </summary>
        public void NextEventFilter()
        {
            List<EventsListFilter> keys = eventData.Keys.ToList();
            int clamp = VTMath.Clamp(keys.IndexOf(currentFilter) + 1, 0, 2);
            currentFilter = keys[clamp];
            ReloadEvents();
        }

        public void PreviousEventFilter()
        {
            List<EventsListFilter> keys = eventData.Keys.ToList();
            // Moves one page back and stops at index 0; from index 0 the value -1 clamps to 0.
            int clamp = VTMath.Clamp(keys.IndexOf(currentFilter) - 1, 0, 2);
            currentFilter = keys[clamp];
            ReloadEvents();
        }

        public void SelectEventFilter(int page)
        {
            List<EventsListFilter> keys = eventData.Keys.ToList();
            // Out-of-range page numbers are clamped into the three valid indexes instead of
            // throwing.
            int clamp = VTMath.Clamp(page, 0, 2);
            currentFilter = keys[clamp];
            ReloadEvents();
        }

        /// <summary>
        /// Public entry for list selection; a null argument clears the selection without touching
        /// the panels. The detail view is marked interactable only for running or entering events.
        /// </summary>
        public void SelectedEventChanged(EventData eventData)
        {
            SelectedEvent = eventData;

            if (SelectedEvent == null)
            {
                return;
            }

            bool interactable = eventData.Status == EventStatus.Running || eventData.Status == EventStatus.Entering;
            View.EventDetailView.Set(eventData.Name, eventData.Type, eventData.OwnerName, eventData.StartTimeUtc,
                                     eventData.RacerIds.Count, eventData.PasswordRequired, eventData.SmartTrainersOnly,
                                     interactable);
            View.RouteDetailView.SetLaps(eventData.Laps);

            // Route info and route detail are looked up independently. Missing info leaves the
            // route panels unchanged. Missing detail shows a waiting indicator, which
            // Handle(RouteDetailRefreshedMessage) later fills.
            RouteInfoData routeInfoData = routeManager.GetRouteInfo(eventData.RouteId);
            if (routeInfoData != null)
            {
                RouteDetailController.SetInfoData(routeInfoData);
                DashboardController.SetRoute(routeInfoData);
            }

            RouteDetailData routeDetailData = routeManager.GetRouteDetail(eventData.RouteId);
            if (routeDetailData == null)
            {
                View.RouteDetailView.SetWaitingIndicator(true);
            }
            else
            {
                RouteDetailController.SetDetailData(routeDetailData);
            }

            // StartCoroutine cannot run on an inactive object in Unity, so the navigation update
            // is skipped while hidden.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(UpdateNavigationTopologyInNextFrame());
            }
        }

        /// <summary>
        /// Opens an event by id from outside the lists: it shows progress, reloads My and Upcoming,
        /// selects the event and runs the action without toggling registration. If the event is not
        /// found after loading, it hides progress and opens the event's web page instead.
        /// </summary>
        public void SelectRegisterLaunch(int eventId)
        {
            var filters = new[] { EventsListFilter.My, EventsListFilter.Upcoming };
            float time = Time.realtimeSinceStartup;
            DashboardController.ShowProgress(CancelStart);
            StartCoroutine(Wait());

            IEnumerator Wait()
            {
                yield return new WaitWhile(() => time + 5f < Time.realtimeSinceStartup);

                // Data sources are assigned in Start, so this waits frame by frame when called
                // before Start has run.
                while (View.CurrentEventsList.DataSource == null || View.MyEventsList.DataSource == null ||
                       View.UpcomingEventsList.DataSource == null)
                {
                    yield return null;
                }

                ReloadEvents(filters);

                StartCoroutine(SelectEventInNextFrame());
            }

            IEnumerator SelectEventInNextFrame()
            {
                // Polls each frame until both reloaded filters report they are no longer expired,
                // so GetEvent searches fresh data.
                yield return new WaitWhile(() => filters.Select(a => eventCache.IsExpired(a)).Any(a => a));

                EventData selection = GetEvent(eventId);
                if (selection == null)
                {
                    DashboardController.HideProgress();
                    RedirectToWebEventDetail(eventId);
                    yield break;
                }

                SelectedEventChanged(selection);
                ActionButtonClickedInternal(null, false);
                View.ShowPage(EventsListFilter.My);
            }
        }

        /// <summary>
        /// Prefers a user-authenticated URL. If building it throws, the error is logged and the
        /// public event page opens instead, so a URL is opened either way.
        /// </summary>
        private async void RedirectToWebEventDetail(int eventId)
        {
            Uri url;
            try
            {
                url = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.EventDetail, eventId);
            }
            catch (Exception e)
            {
                log.Warn(e, "Cannot create url (event detail) for user");
                url = urlProvider.GetPublicUrl(SydenorComPublicUrl.EventDetail, eventId);
            }
            UIUtils.OpenUrl(url);
        }

        private IEnumerator UpdateNavigationTopologyInNextFrame()
        {
            yield return null;
            UpdateNavigationTopology();
        }

        private void UpdateNavigationTopology()
        {
            DashboardController.View.UpdateNavigation();
        }

        /// <summary>
        /// Fills the route detail panel when detail data that was missing at selection time
        /// arrives, then rebuilds navigation because the panel's content has changed.
        /// </summary>
        public void Handle(RouteDetailRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            RouteDetailController.SetDetailData(message.RouteDetail);
            UpdateNavigationTopology();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The guard covers destruction before Awake assigned the manager. Unsubscribing here
            // keeps a pending synchronization from calling back into a destroyed controller.
            if (eventManager != null)
            {
                eventManager.ServerTimeSynchronizationFinished -= EventManagerServerTimeSynchronizationFinished;
                eventManager.StopServerTimeSynchronization();
            }

            if (ntpSyncFailedFlashMessage != null)
            {
                ntpSyncFailedFlashMessage.Hide();
                ntpSyncFailedFlashMessage = null;
            }
        }

        public void Handle(UserSettingsChangedMessage message)
        {
            // Ignores messages without data. Otherwise it expires every filter and empties every
            // stored list, so no page shows events loaded under the previous settings before the
            // current page reloads.
            if (message?.Data == null) return;

            eventCache.SetExpiredAll();
            eventData.Apply(kv => kv.Value.Clear());
            ReloadEvents();
        }

        /// <summary>
        /// Internal signal thrown by RegisterToEvent and caught only in
        /// CheckAndPerformRegisterAction, which turns it into the password dialog.
        /// </summary>
        private class PasswordRequiredException : Exception
        {
        }
    }
}
