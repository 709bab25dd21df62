/*
 * Builds the desktop events dashboard, which takes half the parent's width and its full height.
 * Initialize creates the event and route detail panels, an invisible button over the page titles
 * and the create-event button. Each layout pass then positions them relative to the title, filter
 * and list page views. While the invisible title button holds keyboard-navigation focus, Update
 * reads the left and right arrow keys to page the lists. A change of list page, or of the visible
 * rows in any of the three event lists, asks the desktop dashboard screen to refresh its
 * navigation.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventsDashboardViewDesktop : EventsDashboardViewBase
    {
        public UIButton TitleInvisibleButton { get; private set; }
        /// <summary>
        /// Resolved with an as-cast on every access, so it yields null whenever the dashboard
        /// controller's view is not a DashboardScreenDesktop.
        /// </summary>
        private DashboardScreenDesktop Screen => Controller.DashboardController.View as DashboardScreenDesktop;
        /// <summary>
        /// Last page index seen by the page-view listener, so navigation is refreshed only when the
        /// page actually changes and not on every value change.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Set to Time.time whenever an arrow key pages the lists; this class only writes it.
        /// </summary>
        protected double lastInputTime;

        protected override void Start()
        {
            base.Start();
            // One handler serves all three lists, because any change in visible rows can alter
            // which items navigation can reach.
            CurrentEventsList.OnVisibleItemsChanged.AddListener(OnVisibleRaceItemsChanged);
            MyEventsList.OnVisibleItemsChanged.AddListener(OnVisibleRaceItemsChanged);
            UpcomingEventsList.OnVisibleItemsChanged.AddListener(OnVisibleRaceItemsChanged);
        }

        protected override void Initialize()
        {
            base.Initialize();

            EventDetailView = UIRect.Create<EventDetailViewDesktop>(transform, "EventDetailView");
            EventDetailView.Size = new Vector2(447, 224);
            EventDetailView.DashboardController = Controller;

            RouteDetailView = UIRect.Create<OnlineRaceRouteDetailViewBase>(transform, "RouteDetailView");
            RouteDetailView.Size = new Vector2(447, 224);

            TitleInvisibleButton = UIRect.Create<UIButton>(transform, "TitleInvisibleButton");
            TitleInvisibleButton.BackgroundColor = Colors.Clear;
            // With raycasts off the button never catches pointer input; it matters only as the
            // navigation selection that CheckPagerNavigation tests for.
            TitleInvisibleButton.RaycastTarget = false;

            ListsPageView.OnValueChanged.AddListener(v =>
            {
                if (currentPage != ListsPageView.CurrentPage)
                {
                    Screen.UpdateNavigation();
                    currentPage = ListsPageView.CurrentPage;
                }
            });

            CreateEventButton = ButtonFactory.CreateBlue(transform, I18n.Dashboard.Get("eventCreateEventButton"), size: ButtonSize.Plain);
            CreateEventButton.name = "CreateEventButton";
            CreateEventButton.OnClick.AddListener(Controller.CreateEvent);
            
            // In the Lorvavo build the button is destroyed, so later code must check IsDestroyed
            // before touching it.
            if (Controller.BuildConfig.IsLorvavoApp)
            {
                Destroy(CreateEventButton.gameObject);
            }
        }

        protected override void Update()
        {
            base.Update();
            CheckPagerNavigation();
        }

        protected virtual void CheckPagerNavigation()
        {
            // The null-conditional makes an empty selection compare unequal, so the arrow keys
            // page nothing when no item is selected.
            if (Screen.Navigation.Selected?.Rect == TitleInvisibleButton)
            {
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    lastInputTime = Time.time;
                    ShowPreviousPage();
                }
                
                // The two keys are checked independently, so pressing both in the same frame pages
                // back and then forward.
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    lastInputTime = Time.time;
                    ShowNextPage();
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Size = new Vector2(ParentSize.x / 2, ParentSize.y);

            Layout(0.5f, 0, 0, 0, 0, 0, 0, 0);

            EventDetailView.Layout(0.5f, 0.5f, 1, 1, 0, 0, 20, 70);
            RouteDetailView.Layout(0.5f, 0.5f, 1, 0, 0, 0, 20, 20);
            TitlesPageView.Layout(0.5f, 0.5f, 0, 0, 20, 0, 0, 518);
            FilterView.Layout(0.5f, 0.5f, 0, 0, 20, 0, 0, 438);
            ListsPageView.Layout(0.5f, 0.5f, 0, 0, 20, 0, 0, 358);

            TitleInvisibleButton.Size = new Vector2(TitlesPageView.Width, TitlesPageView.Height);
            TitleInvisibleButton.Position = TitlesPageView.Position;
            // Half of the shorter side gives fully rounded ends; for example, a 300 by 40 title
            // area gets a radius of 20.
            TitleInvisibleButton.CornerRadius = Vector4.one * Mathf.Min(TitleInvisibleButton.Width, TitleInvisibleButton.Height) * 0.5f;

            if (!CreateEventButton.IsDestroyed())
            {
                // Centred on the list page view and placed 10 units below its bottom edge.
                CreateEventButton.Center = ListsPageView.Center;
                CreateEventButton.Top = ListsPageView.Bottom + 10f;
            }
        }

        private void OnVisibleRaceItemsChanged()
        {
            // Only the screen's current view may trigger a navigation refresh, so list changes in
            // a hidden dashboard are ignored.
            if (Screen.CurrentView == transform)
            {
                Screen.NeedsNavigationUpdate();
            }
        }
    }
}
