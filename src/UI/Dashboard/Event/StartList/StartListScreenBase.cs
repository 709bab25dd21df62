/*
 * An abstract start-list screen. The left column holds a filter bar above a racer list. The right
 * column holds the selected racer's detail card and a shared rendered rider model. Awake attaches
 * a StartListScreenController, which loads event data and fills the list. Initialize builds the
 * views, passes the list's controller to it and routes the filter bar's order, order-type and
 * search callbacks to it. Picking a row fills the detail card and asks the controller for that
 * rider's avatar setup, which returns through ShowUserSetup. Subclasses supply the title view and
 * may change the bottom margin.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Event;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.Event.StartList {
    public abstract class StartListScreenBase : BaseScreen {
        /// <summary>
        /// Called once from Initialize. The returned view then gets the default title and the Close
        /// action, and is moved to the last sibling.
        /// </summary>
        protected abstract TitleViewBase CreateTitleView();

        private StartListUserDetailView userDetailView;

        protected TitleViewBase titleView;
        protected RacersListView racersListView;
        public RacersFilterView RacersFilterView { get; private set; }
        protected UIRect rightColumnRect;

        protected UIWaitingIndicatorView waitingIndicator;
        protected UIRect waitingIndicatorAvatarRect;
        protected UIWaitingIndicatorView waitingIndicatorAvatar;
        protected RenderedRiderModelView modelView;

        public StartListScreenController Controller { get; private set; }

        protected override void Awake() {
            base.Awake();
            // Initialize and Start both dereference Controller, so it has to exist before they
            // run.
            Controller = AddComponent<StartListScreenController>();
        }

        protected override void Start() {
            base.Start();
            // Group rides replace the default start-list title that Initialize set.
            if (Controller.EventType == Sydenor.Backend.Event.EventType.GroupRide) {
                this.titleView.SetTitle(I18n.Dashboard.Get("groupRideParticipants"));
            }
        }

        /// <summary>
        /// This is the vertical space left below the racer list; the mobile screen overrides it
        /// with 35.
        /// </summary>
        protected virtual int BottomMargin { get; } = 88;

        protected override void Initialize() {
            base.Initialize();

            CreateBackgroundImage();

            this.CloseOnEscape = true;
            titleView = this.CreateTitleView();
            titleView.SetTitle(I18n.Dashboard.Get("onlineRacesStartList"));
            titleView.CloseButtonAction = Close;

            racersListView = UIRect.Create<RacersListView>(transform);
            racersListView.Size = new Vector2(width: 447, height: 536);
            // These corner radii complement the filter bar's (x and y there, z and w here), so the
            // bar and the list join as one rounded panel.
            racersListView.CornerRadius = new Vector4(x: 0, y: 0, z: 16, w: 16);
            racersListView.MaskChildren = true;
            racersListView.BackgroundColor = Colors.White25;
            racersListView.OnItemSelected.AddListener(OnRacerListItemSelected);

            // The screen controller pushes its filtered and sorted racers through this reference,
            // so it has to be set before the controller loads data.
            Controller.RacersListViewController = racersListView.Controller;

            RacersFilterView = UIRect.Create<RacersFilterView>(transform);
            RacersFilterView.Size = new Vector2(width: 447, height: 44);
            RacersFilterView.CornerRadius = new Vector4(x: 16, y: 16, z: 0, w: 0);
            RacersFilterView.OrderAction = Controller.SetOrder;
            RacersFilterView.OrderTypeAction = Controller.SetOrderType;
            RacersFilterView.SearchAction = Controller.Search;

            rightColumnRect = UIRect.Create<UIRect>(transform, name: "rightColumnRect");
            // The shared model is borrowed: it is reparented into the right column and hidden
            // until a rider setup has loaded. OnDestroy releases it.
            modelView = RenderedRiderModelView.SharedInstance;
            modelView.Parent = rightColumnRect.transform;
            modelView.Active = false;
            modelView.RaycastTarget = false;

            userDetailView = UIRect.Create<StartListUserDetailView>(rightColumnRect.transform, name: "userDetailView");
            userDetailView.Size = new Vector2(width: 447, height: StartListUserDetailView.FixedHeight);

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(this);

            // Moves the title after every sibling created so far, including the main waiting
            // indicator, so it draws over them.
            titleView.SetAsLastSibling();

            waitingIndicatorAvatarRect = UIRect.Create<UIRect>(rightColumnRect.transform);
            waitingIndicatorAvatar = UIRect.Create<UIWaitingIndicatorView>(waitingIndicatorAvatarRect.transform);
            waitingIndicatorAvatar.SetTarget(waitingIndicatorAvatarRect);
            // With a transparent background, only the spinner shows over the model area.
            waitingIndicatorAvatar.BackgroundColor = Color.clear;
        }

        protected override void OnDestroy() {
            // The release is skipped when the shared model now sits under a different parent, so
            // another owner keeps it.
            if (modelView != null && modelView.Parent == rightColumnRect.transform) {
                modelView.Parent = null;
                modelView.Active = false;
            }
            base.OnDestroy();
        }

        private void OnRacerListItemSelected(int section, int row) {
            // Only row is used, as an index into the list controller's current Data.
            EventRiderData itemData = racersListView.Controller.Data[row];
            UpdateRightColumn(itemData);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            titleView.Width = Width;
            // The left column ends 10 units left of centre and the right column starts 10 units
            // right of it, leaving a 20-unit gutter.
            RacersFilterView.Right = Width * 0.5f - 10;
            RacersFilterView.Top = titleView.Height;

            // Example: for a height of 900 and a title height of 80, with the 44-high filter bar
            // and the default margin of 88, the list gets 900 - 80 - 44 - 88 = 688.
            racersListView.Height = Height - titleView.Height - RacersFilterView.Height - BottomMargin;
            racersListView.Right = Width * 0.5f - 10;
            racersListView.Top = RacersFilterView.Bottom;

            // The right column matches the filter bar plus the list, so both columns share top and
            // bottom edges.
            rightColumnRect.Size = new Vector2(racersListView.Width, RacersFilterView.Height + racersListView.Height);
            rightColumnRect.Left = Width * 0.5f + 10;
            rightColumnRect.Top = titleView.Height;

            // The model fills the right column from its origin, and the avatar spinner rect copies
            // its size and position just below.
            modelView.Resize(racersListView.Width, racersListView.Height + RacersFilterView.Height);
            modelView.Position = new Vector2(0, 0);

            waitingIndicatorAvatarRect.Size = modelView.Size;
            waitingIndicatorAvatarRect.Position = modelView.Position;

            userDetailView.Layout(0, 1, 0, 1, 0, 0, 0, 0);
        }

        public virtual void ShowLoading(bool show) {
            if (show) {
                waitingIndicator.Show(Close);
            } else {
                waitingIndicator.Hide();
            }
        }

        private void UpdateRightColumn(EventRiderData racer) {
            userDetailView.SetUserData(racer, isExternal: Controller.IsExternalEvent);
            // The returned Task is not awaited here; the controller calls ShowUserSetup when the
            // setup arrives.
            Controller.LoadUserSetup(racer.FirebaseUid);
        }

        public async Task ShowUserSetup(UserAvatarSetup userSetup) {
            waitingIndicatorAvatar.Show();
            // The model is hidden while the new setup loads, so the previous rider isn't shown
            // under the spinner.
            modelView.Active = false;
            await modelView.Setup(userSetup);
            // The await can outlast the screen, so stop before touching views that may already be
            // destroyed.
            if (IsDestroyed()) {
                return;
            }
            modelView.Active = true;
            waitingIndicatorAvatar.Hide();
        }
    }
}
