/*
 * Builds the events dashboard and keeps two pagers in step: a titles pager and a lists pager, with
 * the page at each index belonging to one event list. A controller component added in Awake
 * receives the filter changes, list selections, action-button clicks and page changes. Update
 * turns the navigation arrows on or off every frame, and shows the detail views and action button
 * only while an event is selected. Subclasses must set EventDetailView and RouteDetailView before
 * the first Update, which reads them.
 */
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.Backend.Event;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Base Online races dashboard view component class implementation
    /// </summary>
    public abstract class EventsDashboardViewBase : UIView
    {
        /// <summary>
        /// Sprite paths for the arrow images of the two pager buttons.
        /// </summary>
        private const string PreviousButtonIcon = "Images/Icons/arrow-left";
        private const string NextButtonIcon = "Images/Icons/arrow-right";

        /// <summary>
        /// Targeted at ListsPageView in Initialize and shown or hidden only through SetWaiting.
        /// </summary>
        private UIWaitingIndicatorView waitingIndicator;

        /// <summary>
        /// Online race detail view instance, displaying selected online race detail
        /// </summary>
        public EventDetailViewBase EventDetailView { get; protected set; }
        /// <summary>
        /// Route detail view of the selected online race
        /// </summary>
        public OnlineRaceRouteDetailViewBase RouteDetailView { get; protected set; }
        /// <summary>
        /// Online race action dashboard button
        /// </summary>
        public EventDashboardActionButton ActionButton { get; private set; }
        /// <summary>
        /// Online races filter view
        /// </summary>
        public OnlineRacesFilterView FilterView { get; private set; }
        /// <summary>
        /// Current online races list (view-model)
        /// </summary>
        public OnlineRacesListView CurrentEventsList { get; private set; }
        /// <summary>
        /// User-specific online races list (view-model)
        /// </summary>
        public OnlineRacesListView MyEventsList { get; private set; }
        /// <summary>
        /// Online Races list to be displayed (view-model)
        /// </summary>
        public OnlineRacesListView UpcomingEventsList { get; private set; }
        /// <summary>
        /// Online races dashboard view controller
        /// </summary>
        public EventsDashboardViewController Controller { get; private set; }
        /// <summary>
        /// Container for online races filtered lists page (view-model)
        /// </summary>
        public UIPageView ListsPageView { get; private set; }
        /// <summary>
        /// Button for going to previous page
        /// </summary>
        public UIButton PreviousButton { get; private set; }
        /// <summary>
        /// Button to go to next page
        /// </summary>
        public UIButton NextButton { get; private set; }
        /// <summary>
        /// Container for online races lists titles including additional functions
        /// </summary>
        public UIPageView TitlesPageView { get; private set; }
        /// <summary>
        /// Online race creation dashboard button
        /// </summary>
        public UIButton CreateEventButton { get; protected set; }

        /// <summary>
        /// Refresh the online races lists data
        /// </summary>
        public void ReloadData()
        {
            // Reloads all three lists, not just the page that is visible.
            CurrentEventsList.ReloadData();
            MyEventsList.ReloadData();
            UpcomingEventsList.ReloadData();
        }

        /// <summary>
        /// Set the waiting for the server response
        /// </summary>
        /// <param name="waiting">Waiting for the server response</param>
        public void SetWaiting(bool waiting)
        {
            if (waiting)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        /// <inheritdoc />
        protected override void Awake()
        {
            base.Awake();

            // Added to the same GameObject; Initialize wires the filter, list selection and
            // action-button callbacks to it, so it must exist before those callbacks are set.
            Controller = this.AddComponent<EventsDashboardViewController>();

            // The returned operation is not awaited, so Awake does not wait for the analytics
            // send.
            this.GetAnalytics().GetElementDisplayEvent("EventsDashboardView").SendAsync().AsyncCall();
        }

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();

            RaycastTarget = false;

            TitlesPageView = Create<UIPageView>(transform, "TitlesPageView");
            TitlesPageView.VisiblePageCount = 2;
            TitlesPageView.CornerRadius = new Vector4(16, 16, 0, 0);
            TitlesPageView.BackgroundColor = Colors.Black;
            TitlesPageView.Size = new Vector2(447, 42);

            PreviousButton = Create<UIButton>(TitlesPageView.transform, "PreviousButton");
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.BackgroundColor = Colors.Clear;
            PreviousButton.Image.Size = new Vector2(18, 35);
            // The button is 1.5 times its 18x35 image, giving a 27x52.5 hit area around the arrow.
            PreviousButton.Size = PreviousButton.Image.Size * 1.5f;
            PreviousButton.Image.Sprite = Resources.Load<Sprite>(PreviousButtonIcon);
            PreviousButton.Image.Color = Colors.White50;
            PreviousButton.CornerRadius = Vector4.one * 10;
            
            NextButton = Create<UIButton>(TitlesPageView.transform, "NextButton");
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.Size = new Vector2(18, 35);
            NextButton.BackgroundColor = Colors.Clear;
            // Reaches the same 27x52.5 button and 18x35 image as PreviousButton, by a different
            // order of steps.
            NextButton.Image.Size = NextButton.Size;
            NextButton.Size = NextButton.Image.Size * 1.5f;
            NextButton.Image.Sprite = Resources.Load<Sprite>(NextButtonIcon);
            NextButton.Image.Color = Colors.White50;
            NextButton.CornerRadius = Vector4.one * 10;
            
            FilterView = Create<OnlineRacesFilterView>(transform, "FilterView");
            FilterView.Size = new Vector2(447, 40);
            // Filter changes go straight to the controller; this view keeps no filter state.
            FilterView.OrderAction = Controller.SetOrder;
            FilterView.OrderTypeAction = Controller.SetOrderType;
            FilterView.SearchAction = Controller.SetSearch;

            ListsPageView = Create<UIPageView>(transform, "ListsPageView");
            ListsPageView.Size = new Vector2(447, 392);
            
            //callback configuration
            ListsPageView.OnValueChanged.AddListener(_ =>
            {
                // Recolours the titles whenever the list page changes, whatever caused the change.
                HighlightPagerTitleText(ListsPageView.CurrentPage);
            });
            
            // The call order fixes the page indices at 0, 1 and 2. ShowPage(EventsListFilter)
            // casts the enum to these indices, so the enum values must follow the same order.
            CurrentEventsList = CreateRaceList(I18n.Dashboard.Get("eventCategoriesTabAllEvents"), "CurrentEvents");
            MyEventsList = CreateRaceList(I18n.Dashboard.Get("eventCategoriesTabMyEvents"), "MyEvents");
            UpcomingEventsList = CreateRaceList(I18n.Dashboard.Get("eventCategoriesTabUpcomingEvents"), "UpcomingEvents");

            PreviousButton.OnClick.AddListener(ShowPreviousPage);
            NextButton.OnClick.AddListener(ShowNextPage);
            
            
            ActionButton = Create<EventDashboardActionButton>(transform, "ActionButton");
            ActionButton.DashboardController = Controller;
            ActionButton.Size = new Vector2(200, 90);
            ActionButton.OnClick.AddListener(Controller.ActionButtonClicked);
            // The action button triggers a relayout when its state changes, because LayoutChildren
            // recomputes its preferred width and clamps its position.
            ActionButton.ButtonStateChanged = LayoutChildren;

            waitingIndicator = Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(ListsPageView);
        }

        protected override void Update()
        {
            base.Update();
            
            // With 3 pages, Next is hidden on page 2 and Previous is hidden on page 0.
            var hasNextPage = ListsPageView.CurrentPage < ListsPageView.PageCount - 1;
            NextButton.Active = hasNextPage;

            var hasPreviousPage = ListsPageView.CurrentPage > 0;
            PreviousButton.Active = hasPreviousPage;

            // The detail views and the action button only make sense for a chosen event, so all
            // three are hidden while nothing is selected.
            var selectedEvent = Controller.SelectedEvent != null;
            RouteDetailView.Active = selectedEvent;
            EventDetailView.Active = selectedEvent;
            ActionButton.Active = selectedEvent;
        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            PreviousButton.Layout(0, 0.5f, 0, 0.5f, left: 10);
            NextButton.Layout(1, 0.5f, 1, 0.5f, right: 10);
            // Width is updated before the centred layout so the button is centred at its current
            // size.
            ActionButton.SetPreferredWidth();
            ActionButton.Layout(0.5f, 1, 0.5f, 1, top: 10);
            
            var dashboard = GetComponentInParent<DashboardScreenBase>();

            // While the workout button is shown, the action button is pushed left so its right
            // edge stays 20 units left of the switch holder; otherwise it keeps its centred
            // position.
            if (dashboard != null && dashboard.WorkoutButton != null && dashboard.WorkoutButton.Active && ActionButton.Right > dashboard.WorkoutsEventsRouteSwitchHolder.Left - 20)
            {
                ActionButton.Right = dashboard.WorkoutsEventsRouteSwitchHolder.Left - 20;
            }
        }
        
        private void HighlightPagerTitleText(int currentPage)
        {
            for (var i = 0; i < TitlesPageView.PageCount; i++)
            {
                // Relies on each title page holding one TextMeshProUGUI, with child order matching
                // page order; the current page's title turns yellow and the rest white.
                var text = TitlesPageView.Content.transform.GetChild(i).GetComponentInChildren<TMPro.TextMeshProUGUI>();
                text.color = currentPage == i ? Colors.Yellow : Colors.White;
            }
        }

        private OnlineRacesListView CreateRaceList(string listTitle, string name = null)
        {
            // Each call adds one title page and then one list page, so both pagers grow together
            // and share the new index.
            var button = ButtonFactory.CreateTransparent(TitlesPageView.transform, listTitle, null, ButtonSize.Plain, ButtonStyle.Plain);
            button.name = name + "TitleButton";

            button.Label.FontSize = 25;
            button.Label.Font = Fonts.WorkSansBlack;
            button.Label.TrimSize();
            button.Label.VerticalOverflow = VerticalWrapMode.Truncate;
            TitlesPageView.AddPage(button);

            // Captured per call, so each title button's click opens its own page rather than the
            // last one added.
            var idx = TitlesPageView.PageCount - 1;

            button.OnClick.AddListener(() =>
            {
                ShowPage(idx);
            });

            var listView = Create<OnlineRacesListView>(ListsPageView.transform);
            listView.name = name + "ListView";
            listView.BackgroundColor = Colors.Black70;
            listView.CornerRadius = new Vector4(0, 0, 16, 16);
            listView.Size = new Vector2(447, 382);
            // A selection in any of the three lists goes to the same controller handler.
            listView.Controller.OnlineRaceSelectionChanged = Controller.SelectedEventChanged;
            ListsPageView.AddPage(listView);
            
            return listView;
        }

        /// <summary>
        /// Moves both pagers to the same index and then tells the controller which filter is now
        /// active.
        /// </summary>
        private void ShowPage(int page)
        {
            TitlesPageView.ShowPage(page);
            ListsPageView.ShowPage(page);
            Controller.SelectEventFilter(page);
        }

        protected void ShowPreviousPage() => ShowPreviousPage(false);
        
        /// <summary>
        /// The roll flag is passed unchanged to both pagers; the controller is then told to step
        /// back to the previous filter.
        /// </summary>
        private void ShowPreviousPage(bool roll)
        {
            TitlesPageView.ShowPreviousPage(roll);
            ListsPageView.ShowPreviousPage(roll);
            Controller.PreviousEventFilter();
        }

        protected void ShowNextPage() => ShowNextPage(false);
        
        protected void ShowNextPage(bool roll)
        {
            TitlesPageView.ShowNextPage(roll);
            ListsPageView.ShowNextPage(roll);
            
            Controller.NextEventFilter();
        }
        
        /// <summary>
        /// The enum form of ShowPage, for callers outside this class; the cast relies on the list
        /// order set up in Initialize.
        /// </summary>
        public void ShowPage(EventsListFilter page)
        {
            TitlesPageView.ShowPage((int)page);
            ListsPageView.ShowPage((int)page);
            Controller.SelectEventFilter((int)page);
        }
    }
}
