using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Dropdown;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using PeldaRia.UI.PageView;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Workout;
using Sydenor.UI.Activity;
using Sydenor.UI.AdminDebugView;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Common;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.InstantRides;
using Sydenor.UI.Dashboard.Tutorial;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.UI.Factories;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.Update.New;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.UserProfile.Settings;
using Sydenor.UI.Workout.SelectWorkout;
using Tests;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Sydenor.Tests
{
    /// <summary>
    /// The PeldaRia.UI rules screens rest on: where anchors and margins put a view and how big a
    /// label makes itself; how the screen stack pushes, goes back and runs dialog actions, that
    /// Escape closes an open dialog before its screen and that a dialog filled after it is shown
    /// stands in the middle of its screen; which
    /// rows a list shows, how it reuses their items, and what a dropdown choice reports, also in
    /// the profile's gender row; that a wheel scrolls a list, making the rows that come into sight,
    /// and a date picker's capped day list, and that the workout search header takes the list's
    /// width and a placeholder card in that list selects no workout; which colour a press or drag
    /// on the avatar colour slider picks; on
    /// which thread view controllers take their messages; the keys the host presses, which the
    /// program's own key handling sees and which move through and choose from an open year list;
    /// and that a pointer at a button's centre reaches that
    /// button, past an icon button's empty label beside it, page dots that take no input, the
    /// page a page view beside it has paged away and a challenge card's days-left label over it,
    /// at a new-features row with no background colour reaches the row, and at an open dropdown
    /// list's item reaches it past a button made after the dropdown and a mask above it; that a
    /// flash message shown again keeps its place; where an event card's first layout puts its
    /// Watch button; where the dashboard tour's overlay puts its hole when its sprite comes from a
    /// path; and that a view over the screen lays out again when the screen's size changes,
    /// also one hidden while the UI scale changes; that a countdown button paused half-way
    /// fires after its unpaused duration; that the welcome screen's text ends above its
    /// continue button from its first layout; and that the profile's career bar starts at its
    /// reference width.
    /// </summary>
    public class PeldariaUiTests
    {
        [Fact]
        public void LayoutPlacesViewsByAnchorsAndMarginsAndLabelsSizeToTheirText()
        {
            var parent = UIRect.Create<UIView>(null, "parent");
            parent.Size = new Vector2(200, 100);

            var stretched = UIRect.Create<UIView>(parent.transform, "stretched");
            stretched.Stretch();
            Assert.Equal(new Vector2(200, 100), stretched.Size);

            // A stretched view follows its parent's size.
            parent.Size = new Vector2(300, 100);
            Assert.Equal(300, stretched.Width);
            Assert.True(parent.NeedsLayoutChildren);

            // The app's dialog button: its bottom-right corner on the middle of the
            // parent's bottom edge, 10 px to the left and 15 px up, its size kept.
            var button = UIRect.Create<UIView>(parent.transform, "button");
            button.Size = new Vector2(40, 20);
            button.Layout(0.5f, 1, 1, 1, 0, 0, 10, 15);
            Assert.Equal(new Vector2(100, 65), button.Position);
            Assert.Equal(new Vector2(40, 20), button.Size);

            var corner = UIRect.Create<UIView>(parent.transform, "corner");
            corner.Size = new Vector2(20, 10);
            corner.Layout(1, 1, 1, 1, right: 5, bottom: 5);
            Assert.Equal(295, corner.Right);
            Assert.Equal(95, corner.Bottom);
            Assert.Equal(new Vector2(20, 10), corner.Size);

            // The app's duration pill: icon 10 px in, title ending 87 px before the right
            // edge, value label from x = 101, all centred vertically.
            var pill = UIRect.Create<DurationView>(null, "pill");
            pill.LayoutChildrenIfNeeded();
            var icon = pill.transform.Find("icon").GetComponent<UIImage>();
            var title = pill.transform.Find("titleLabel").GetComponent<UILabel>();
            var value = pill.transform.Find("valueLabel").GetComponent<UILabel>();
            Assert.Equal(new Vector2(186, 31), pill.Size);
            Assert.Equal(10, icon.Left);
            Assert.Equal(99, title.Right);
            Assert.Equal(101, value.Left);
            Assert.Equal(15.5f, value.CenterY);

            var label = UIRect.Create<UILabel>(parent.transform, "label");
            label.FontSize = 10;
            label.Text = "Hello world";
            label.TrimSize();
            var oneLine = label.Height;
            Assert.Equal(Mathf.Ceil(10 * UILabel.LineHeight), oneLine);
            Assert.Equal(Mathf.Ceil(11 * 10 * UILabel.CharacterAdvance), label.Width);

            label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            label.TrimSize(40);
            Assert.True(label.Width <= 40);
            Assert.Equal(Mathf.Ceil(2 * 10 * UILabel.LineHeight), label.Height);
        }

        [Fact]
        public void LayoutWithNoAnchorsPutsAViewAtItsParentsTopLeft()
        {
            // The app's route card lays its profile image over its top half with Layout().
            var card = UIRect.Create<RouteViewDesktop>(null, "card");
            card.Size = new Vector2(284, 188);
            card.LayoutChildrenIfNeeded();

            var profile = card.transform.Find("profileImageView").GetComponent<UIRect>();
            Assert.Equal(Vector2.zero, profile.Position);
            Assert.Equal(new Vector2(284, 94), profile.Size);
        }

        [Fact]
        public void AViewOverTheScreenLaysOutAgainWhenTheScreensSizeChanges()
        {
            // The app's route card stretched over a canvas that covers the screen, as an
            // open screen is.
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            var card = UIRect.Create<RouteViewDesktop>(canvas.transform, "card");
            card.Stretch();
            EngineHost.Frame();
            var profile = card.transform.Find("profileImageView").GetComponent<UIRect>();
            try
            {
                // The low graphics quality's resolution.
                Screen.SetResolution(1024, 576, false);
                EngineHost.Frame();

                Assert.Equal(new Vector2(1024, 288), profile.Size);

                // Hidden, as a screen under another one is, while the UI scale changes.
                card.Active = false;
                canvas.GetComponent<Canvas>().scaleFactor = 2f;
                card.Active = true;
                EngineHost.Frame();

                Assert.Equal(new Vector2(512, 144), profile.Size);
            }
            finally
            {
                Screen.SetResolution(1920, 1080, false);
                UnityEngine.Object.Destroy(canvas);
            }
        }

        [Fact]
        public void ViewControllersHandleMessagesOnceThePublisherHasRun()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var mainThread = Thread.CurrentThread.ManagedThreadId;
            var messenger = new EventAggregator();
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : previous(service, key);
            try
            {
                var controller = UIRect.Create<UIView>(null, "view").AddComponent<RouteSelectionRecorder>();

                // The route tile publishes its selection while the dashboard is still building it.
                messenger.PublishOnUIThread(new RouteSelectedMessage(1, null));
                Assert.Empty(controller.Threads);
                EngineHost.Frame();
                Assert.Equal(new[] { mainThread }, controller.Threads);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        [Fact]
        public void ScreenStackPushesGoesBackOnEscapeAndRunsDialogActions()
        {
            var messenger = new EventAggregator();
            var appeared = new List<ScreenAppearedMessage>();
            messenger.Subscribe(new AppearedRecorder(appeared));
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : previous(service, key);
            try
            {
                var root = new GameObject("Screens", typeof(RectTransform));
                var rootRect = (RectTransform)root.transform;
                rootRect.anchorMin = Vector2.zero;
                rootRect.anchorMax = Vector2.one;
                rootRect.sizeDelta = Vector2.zero;
                var screens = root.AddComponent<ScreensController>();

                var first = UIRect.Create<UIScreen>(null, "first");
                var firstController = first.AddComponent<RecordingScreenController>();
                screens.Push(first);
                var second = UIRect.Create<UIScreen>(null, "second");
                var secondController = second.AddComponent<RecordingScreenController>();
                second.CloseOnEscape = true;
                screens.Push(second);

                Assert.Same(second, screens.Top);
                Assert.True(second.IsOnTop);
                Assert.False(first.Active);
                Assert.Equal(new[] { true }, secondController.Appearances);
                Assert.Equal(new Vector2(1920, 1080), second.Size);

                // Escape pressed by the host: the screen stack sees it go down in the next frame.
                EngineHost.PressKey(KeyCode.Escape);
                EngineHost.Frame();

                Assert.Same(first, screens.Top);
                Assert.True(first.Active);
                Assert.Equal(1, secondController.Closes);
                Assert.Equal(new[] { true, false }, firstController.Appearances);
                Assert.Equal(new[] { true, true, false }, appeared.Select(m => m.Pushed));
                Assert.Same(first, appeared.Last().Screen);

                // A screen that does not close on escape stays.
                first.OnEscape();
                Assert.Same(first, screens.Top);

                var ran = new List<string>();
                var dialog = UIRect.Create<UIDialog>(null, "dialog");
                dialog.SetTitle("Leave?");
                dialog.AddAction(new DialogAction("Stay", DialogActionStyle.Cancel, () => ran.Add("stay")));
                dialog.AddAction(new DialogAction("Leave", DialogActionStyle.Destructive, () => ran.Add("leave")));
                first.ShowDialog(dialog);
                Assert.Same(first, dialog.GetComponentInParent<UIScreen>());

                var leave = dialog.GetComponentsInChildren<UIButton>().Single(b => b.Text == "Leave");
                leave.OnClick.Invoke();
                Assert.Equal(new[] { "leave" }, ran);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// Escape on a screen with the workout detail's limited-access dialog open closes the
        /// dialog through its close button and keeps the screen; the next Escape closes the screen.
        /// </summary>
        [Fact]
        public void EscapeClosesTheOpenMarketingDialogBeforeItsScreen()
        {
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? new EventAggregator() : previous(service, key);
            try
            {
                var screens = new GameObject("Screens", typeof(RectTransform)).AddComponent<ScreensController>();
                screens.Push(UIRect.Create<UIScreen>(null, "first"));
                var detail = UIRect.Create<UIScreen>(null, "detail");
                detail.CloseOnEscape = true;
                screens.Push(detail);
                var dialog = UIRect.Create<MarketingDialogMobile>();
                detail.ShowDialog(dialog);
                dialog.CloseButton = d => detail.HideDialog(d);

                EngineHost.PressKey(KeyCode.Escape);
                EngineHost.Frame();
                Assert.Same(detail, screens.Top);
                Assert.Equal(0, detail.DialogCount);

                EngineHost.PressKey(KeyCode.Escape);
                EngineHost.Frame();
                Assert.Equal("first", screens.Top.name);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// The workout detail's limited-access dialog, which the screen fills after showing it,
        /// stands in the middle of a screen of OSX's 1600 x 900 workout units once it has its
        /// size, also when the screen's dialogs have been laid out before (its training-plan
        /// question was shown and answered first).
        /// </summary>
        [Fact]
        public void ADialogFilledAfterItIsShownStaysInTheMiddleOfItsScreen()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var screens = UIRect.Create<UIView>(null, "Screens");
            screens.Size = new Vector2(1600, 900);
            var detail = UIRect.Create<UIScreen>(screens.transform, "WorkoutDetailScreen");
            detail.Stretch();
            var question = UIRect.Create<UIView>(null, "trainingPlanNotJoinedDialog");
            detail.ShowDialog(question);
            EngineHost.Frame();
            detail.HideDialog(question);
            var dialog = UIRect.Create<MarketingDialogDesktop>();
            detail.ShowDialog(dialog);
            dialog.SetData(new BasicMarketingDialogViewModel.Builder()
                .WithTitle("Subscription expired")
                .WithMessage("Upgrade to ride every workout.")
                .WithPrimaryButton(new MarketingButtonViewModel("Upgrade", DialogActionStyle.Default))
                .Build());
            EngineHost.Frame();

            Assert.Equal(499, dialog.Width);
            Assert.Equal(new Vector2(800, 450), dialog.Center);
        }

        /// <summary>
        /// F2 pressed by the host hides the admin view's frame rate when the key comes up, in the
        /// frame after it went down.
        /// </summary>
        [Fact]
        public void F2HidesTheAdminViewsFrameRateWhenTheKeyComesUp()
        {
            var adminView = new GameObject("AdminDebugView", typeof(RectTransform)).AddComponent<AdminDebugViewController>();
            var frameRate = adminView.GetComponentInChildren<FpsView>(true);

            EngineHost.PressKey(KeyCode.F2);
            EngineHost.Frame();
            Assert.True(frameRate.Active);
            EngineHost.Frame();
            Assert.False(frameRate.Active);
        }

        [Fact]
        public void ListShowsOnlyRowsInSightReusesTheirItemsAndReportsChoices()
        {
            var source = new NumberSource(100, 40);
            var list = UIRect.Create<UIListView>(null, "list");
            list.Size = new Vector2(300, 200);
            list.DataSource = source;
            list.ReloadData();

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, list.VisibleItems.Select(i => list.GetPath(i).row));
            Assert.Equal(5, source.Created);
            Assert.Equal(new Vector2(300, 4000), list.Content.Size);

            list.ContentOffsetY = 400;
            Assert.Equal(new[] { 10, 11, 12, 13, 14 }, list.VisibleItems.Select(i => list.GetPath(i).row));
            Assert.Equal(5, source.Created);
            Assert.Equal(400, list.GetVisibleItem(new ListViewPath(0, 10)).Top);

            var selected = new List<(int, int)>();
            list.OnItemSelected.AddListener((section, row) => selected.Add((section, row)));
            list.SelectItem(new ListViewPath(0, 3));
            Assert.Empty(selected);
            list.GetVisibleItem(new ListViewPath(0, 12)).OnPointerClick(null);
            Assert.Equal(new[] { (0, 12) }, selected);
            Assert.True(list.IsItemSelected(new ListViewPath(0, 12)));
            Assert.False(list.IsItemSelected(new ListViewPath(0, 3)));

            var dropdown = UIRect.Create<UIDropdown>(null, "dropdown");
            var chosen = new List<int>();
            dropdown.OnValueChanged.AddListener(chosen.Add);
            dropdown.SetItems(new[] { "Metric", "Imperial", "Mixed" });
            Assert.Equal(0, dropdown.SelectedIndex);
            dropdown.GetItem(2).OnPointerClick(null);
            Assert.Equal(2, dropdown.SelectedIndex);
            Assert.Equal("Mixed", dropdown.Text);
            Assert.Equal(new[] { 2 }, chosen);
        }

        [Fact]
        public void ViewControllerTakesAMessagePublishedOffTheUiThreadOnIt()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var messenger = new EventAggregator();
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : null;
            try
            {
                var rides = new GameObject("rides").AddComponent<InstantRidesTileViewController>();
                bool? withUiContext = null;
                rides.DataUpdated = () => withUiContext = SynchronizationContext.Current != null;

                // The ride manager publishes a new ride list on the thread its request ended on.
                var publisher = new Thread(() => messenger.PublishOnCurrentThread(new InstantRidesRefreshedMessage(new List<InstantRideInfoData>())));
                publisher.Start();
                publisher.Join();

                Assert.True(TestEngine.RunUntil(() => withUiContext.HasValue));
                Assert.True(withUiContext);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        [Fact]
        public void ProfileGenderRowStaysOpenWhileAnItemIsPickedAndSavesIt()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                new GameObject("EventSystem").AddComponent<EventSystem>();
                var row = UIRect.Create<SettingsGenderItem>(null, "GenderItem");
                var saved = new List<double>();
                row.SetEditable(0, 1, "", saved.Add);
                row.SetValue("male");

                Click(row.gameObject);
                Click(row.Dropdown.GetItem(1).gameObject);
                Click(row.SaveButton.gameObject);

                Assert.Equal(new[] { 1.0 }, saved);
                Assert.Equal(row.Dropdown.GetItem(1).Text, row.Dropdown.Text);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        [Fact]
        public void APressAndDragOnTheAvatarColourSliderPickTheColourUnderThePointer()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The part screens' slider: top to bottom, red at the top and blue at the bottom.
            var slider = UIRect.Create<UIColorSliderAppleTv>(null, "colorSlider");
            slider.Direction = UnityEngine.UI.Slider.Direction.TopToBottom;
            slider.SetColors(new[] { Color.red, Color.green, Color.blue });
            slider.Size = new Vector2(40, 300);
            // Its first frame builds the colours in Update, after the pending layout.
            EngineHost.Frame();
            var picked = new List<Color>();
            slider.ColorChanged = picked.Add;

            // A root view's top-left corner is at the screen's centre.
            var top = new Vector2(Screen.width, Screen.height) / 2;
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = top - new Vector2(0, 290) };
            ExecuteEvents.Execute<IPointerDownHandler>(slider.gameObject, data, (h, e) => h.OnPointerDown((PointerEventData)e));
            data.position = top - new Vector2(0, 10);
            ExecuteEvents.Execute<IDragHandler>(slider.gameObject, data, (h, e) => h.OnDrag((PointerEventData)e));

            Assert.Equal(new[] { Color.blue, Color.red }, picked);
        }

        [Fact]
        public void APointerAtAnIconButtonsCentreReachesItNotTheButtonLeftOfIt()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The ride screen's pause button and, 10 px left of it and made after it, its lap button.
            var screen = UIRect.Create<UIRect>(null, "rideScreen");
            var pause = ButtonFactory.CreateBlack(screen.transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            var lap = ButtonFactory.CreateBlack(screen.transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            pause.Left = 300;
            lap.Right = pause.Left - 10;
            EngineHost.Frame();

            Assert.Equal(pause.gameObject, TopHitAtCentre(pause));
        }

        [Fact]
        public void APointerAtAButtonUnderPageDotsThatTakeNoInputReachesTheButton()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The dashboard tour's Skip button under its seven page dots, which take no input there.
            var tour = UIRect.Create<UIView>(null, "TutorialInfoView");
            var skip = UIRect.Create<UIButton>(tour.transform, "SkipButton");
            skip.Size = new Vector2(80, 40);
            var dots = UIRect.Create<UIPageControl>(tour.transform, "pageControl");
            dots.PageCount = 7;
            dots.TrimSize();
            dots.Center = skip.Center;
            dots.Interactable = false;
            EngineHost.Frame();

            Assert.Equal(skip.gameObject, TopHitAtCentre(skip));
        }

        [Fact]
        public void ATourHoleDrawnWithASpriteFromAPathSitsAroundItsView()
        {
            // The dashboard tour's overlay with a sprite path: the hole is the view grown by the
            // 10 px outset on every side.
            var overlay = UIRect.Create<TutorialOverlayView>(null, "TutorialOverlayView");
            overlay.Size = new Vector2(800, 600);
            overlay.SpritePath = "Images/Icons/shadow-change-route-box";
            overlay.Set(new Vector2(100, 50), new Vector2(200, 40), Vector4.one * 16);

            var hole = typeof(SlicedImageInQuad).GetField("rect", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal(new Rect(90, 40, 220, 60), (Rect)hole.GetValue(overlay.GetComponent<SlicedImageInQuad>()));
        }

        [Fact]
        public void APointerAtAButtonBesideAPageViewReachesItNotThePagePagedAwayOverIt()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The dashboard's route tab button, and right of it a tile's page view paged on, whose
            // first page now lies over the button, outside the page view.
            var dashboard = UIRect.Create<UIView>(null, "dashboard");
            var tab = UIRect.Create<UIButton>(dashboard.transform, "TabButton0");
            tab.Size = new Vector2(80, 40);
            var pageView = UIRect.Create<UIPageView>(dashboard.transform, "PageView");
            pageView.Position = new Vector2(100, 0);
            pageView.Size = new Vector2(200, 40);
            pageView.AddPage(UIRect.Create<UIButton>(null, "page0"));
            pageView.AddPage(UIRect.Create<UIButton>(null, "page1"));
            pageView.ShowNextPage();
            EngineHost.Frame();

            Assert.Equal(tab.gameObject, TopHitAtCentre(tab));
        }

        [Fact]
        public void APointerAtAChallengeCardsDetailButtonReachesItPastTheDaysLeftLabel()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // A dashboard challenge card, its days-left label centred on the buttons' row.
            var card = UIRect.Create<ChallengeView>(null, "ChallengeView");
            card.Size = new Vector2(447, 225);
            card.transform.Find("TimeInfoLabel").GetComponent<UILabel>().Text = I18n.Dashboard.Get("challengesDaysLeft", 26);
            EngineHost.Frame();

            Assert.Equal(card.DetailButton.gameObject, TopHitAtCentre(card.DetailButton));
        }

        [Fact]
        public void AnEventCardsWatchButtonSitsLeftOfItsStartListButtonFromTheFirstLayout()
        {
            // The events dashboard's card, laid out once as when the first event is picked.
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            IoC.GetInstance = (service, key) => null;
            var card = UIRect.Create<EventDetailViewDesktop>(null, "EventDetailView");
            card.Size = new Vector2(447, 224);
            card.Set("Riverside Sprint", EventType.Race, "Harbour Riders Club", DateTime.UtcNow, 0, false, false, true);
            card.LayoutChildrenIfNeeded();

            Assert.Equal(card.StartListButton.Left - 20, card.WatchButton.Right);
        }

        [Fact]
        public void APointerAtANewFeatureRowNeverSelectedReachesTheRow()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The new-features screen's sidebar and a feature row that was never selected, so has no background colour.
            var sideBar = UIRect.Create<UIImage>(null, "sideBarBackground");
            sideBar.Size = new Vector2(520, 888);
            var row = NewFeatureRows.Create(sideBar.transform, "New avatar parts");
            row.Size = new Vector2(520, 88);
            row.Top = 200;
            EngineHost.Frame();

            Assert.Equal(row.gameObject, TopHitAtCentre(row));
        }

        [Fact]
        public void APointerAtAnOpenDropdownsItemReachesItPastAButtonLaidAfterTheDropdownAndAMaskAboveIt()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The sign-up profile's day list, open over the country field's button, made after it,
            // and past the bottom of a mask above it (as a scroll view's), which ends above item 2.
            var profile = UIRect.Create<UIView>(null, "EditUserProfileScreen");
            var day = DropdownFactory.Create(profile.transform, "DayDropdown");
            day.SetItems(new[] { "Day", "1", "2" });
            var country = UIRect.Create<UIButton>(profile.transform, "countryButton");
            country.Size = new Vector2(200, 40);
            country.Top = day.Height + day.ItemHeight;
            profile.Size = new Vector2(200, day.Height + 2 * day.ItemHeight);
            profile.MaskChildren = true;
            day.ShowItems();
            EngineHost.Frame();

            Assert.Equal(day.GetItem(1).gameObject, TopHitAtCentre(day.GetItem(1)));
            Assert.Equal(day.GetItem(2).gameObject, TopHitAtCentre(day.GetItem(2)));
        }

        [Fact]
        public void AFlashMessageShownAgainKeepsItsPlace()
        {
            // The flash messages over the screens, and the devices screen's adapter message, shown at each check.
            var flashMessages = UIRect.Create<UIView>(null, "FlashMessages");
            flashMessages.Size = new Vector2(1920, 1080);
            var controller = flashMessages.AddComponent<FlashMessagesController>();
            var adapterOff = FlashMessageFactory.CreateError("Adapter ble turned off error");
            controller.ShowMessage(adapterOff);
            var bottom = adapterOff.Bottom;

            controller.ShowMessage(adapterOff);

            Assert.Equal(bottom, adapterOff.Bottom);
        }

        [Fact]
        public void AWheelOverAListScrollsItAndMakesTheRowsComingIntoSight()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var list = UIRect.Create<UIListView>(null, "list");
            list.Size = new Vector2(300, 200);
            list.DataSource = new NumberSource(100, 40);
            list.ReloadData();
            EngineHost.Frame();

            Wheel(list, -400);
            EngineHost.Frame();

            Assert.Equal(400, list.ContentOffsetY);
            Assert.Equal(new[] { 10, 11, 12, 13, 14 }, list.VisibleItems.Select(i => list.GetPath(i).row));
        }

        [Fact]
        public void AWheelOverTheBirthDatePickersDayListBringsDay28IntoTheList()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                new GameObject("EventSystem").AddComponent<EventSystem>();
                // The sign-up profile's picker, its day list open and capped at 200 px (days 0-6 in sight).
                var picker = DatePickerFactory.Create(null, "Date of birth");
                picker.DayDropdown.ShowItems();
                EngineHost.Frame();
                var day28 = picker.DayDropdown.GetItem(28);

                Wheel(picker.DayDropdown.ItemsView, -760);
                EngineHost.Frame();

                Assert.Equal(day28.gameObject, TopHitAtCentre(day28));
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// The arrow keys and Return pressed by the host move through the birth date picker's open
        /// year list and choose, as the TV remote does.
        /// </summary>
        [Fact]
        public void ArrowKeysAndReturnPressedByTheHostChooseFromTheOpenYearList()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                new GameObject("EventSystem").AddComponent<EventSystem>();
                var picker = DatePickerFactory.Create(null, "Date of birth");
                picker.YearDropdown.ShowItems();
                foreach (var key in new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.UpArrow, KeyCode.Return })
                {
                    EngineHost.PressKey(key);
                    EngineHost.Frame();
                    EngineHost.Frame();
                }

                Assert.Equal(2, picker.YearDropdown.SelectedIndex);
                Assert.False(picker.YearDropdown.ItemsView.Active);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        [Fact]
        public void TheWorkoutSearchHeaderTakesTheWidthTheListGetsAfterItsFirstLoad()
        {
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                // Its Start loads the list while the list is still 100 px wide.
                var list = UIRect.Create<WorkoutListView>(null, "workoutListView");
                EngineHost.Frame();
                list.Size = new Vector2(1600, 900);
                EngineHost.Frame();

                Assert.Equal(1600, list.HeaderView.Width);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        [Fact]
        public void APlaceholderCardShownWhileSearchingSelectsNoWorkout()
        {
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                new GameObject("EventSystem").AddComponent<EventSystem>();
                var list = UIRect.Create<WorkoutListView>(null, "workoutListView");
                list.Size = new Vector2(1600, 900);
                EngineHost.Frame();
                var selected = new List<WorkoutData>();
                list.WorkoutSelected = selected.Add;
                list.UpdateView(new[] { new WorkoutData { Name = "Sweet spot", Intervals = new List<WorkoutIntervalData> { new WorkoutIntervalData { Duration = 600, PrimaryValue = 0.9f } } } });
                // A new search shows placeholders in the same, recycled cards.
                list.UpdateView(new WorkoutData[] { null });

                Click(list.GetComponentsInChildren<WorkoutCardSmall>().First(card => !card.Hidden).gameObject);

                Assert.Empty(selected);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// The ride-next dialog's Continue, counting down 1 s while the rider pedals, fires after
        /// 1 s of pedaling when the rider stops for a while half-way.
        /// </summary>
        [Fact]
        public void ACountdownPausedHalfWayFiresAfterItsUnpausedDuration()
        {
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                var button = ButtonFactory.CreateTimeoutButton(null, "Continue", 1, Color.green);
                var fired = false;
                button.TimedAction = () => fired = true;
                var clock = System.Diagnostics.Stopwatch.StartNew();
                TestEngine.RunUntil(() => clock.Elapsed.TotalSeconds > 0.5);
                button.Pause();
                TestEngine.RunUntil(() => clock.Elapsed.TotalSeconds > 1.1);
                button.Unpause();

                // Half a second of pedaling is left; 0.75 s is well past it.
                TestEngine.RunUntil(() => fired || clock.Elapsed.TotalSeconds > 1.85);

                Assert.True(fired);
                UnityEngine.Object.Destroy(button.gameObject);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// The welcome screen after sign-up: its text starts 25 px under the title and ends 50 px
        /// above the bottom of its continue button from the first layout on.
        /// </summary>
        [Fact]
        public void TheWelcomeScreensTextEndsAboveItsContinueButtonFromTheFirstLayout()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? new EventAggregator() : null;
            try
            {
                var welcome = UIRect.Create<WelcomeScreenDesktop>(null, "WelcomeScreenDesktop");
                welcome.Size = new Vector2(1920, 1080);
                welcome.LayoutChildrenIfNeeded();

                var title = welcome.transform.Find("titleLabel").GetComponent<UILabel>();
                var content = welcome.transform.Find("contentLabel").GetComponent<UILabel>();
                var button = welcome.transform.Find("ContinueButton").GetComponent<UIButton>();
                Assert.Equal(title.Bottom + 25, content.Top);
                Assert.Equal(button.Bottom - 50, content.Bottom);
                UnityEngine.Object.Destroy(welcome.gameObject);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// The profile's career bar starts at its reference size, ten bars of 12 px and more with
        /// 12 px between them, and lays them out side by side from the left.
        /// </summary>
        [Fact]
        public void TheCareerBarStartsAtItsReferenceWidthWithItsBarsSideBySide()
        {
            var bar = UIRect.Create<CareerProgressView>(null, "careerProgressView");
            bar.LayoutChildrenIfNeeded();

            Assert.Equal(558, bar.Width);
            var first = bar.transform.Find("progressBar1").GetComponent<UIRect>();
            var second = bar.transform.Find("progressBar2").GetComponent<UIRect>();
            Assert.Equal(new Vector2(0, 12), new Vector2(first.Left, first.Width));
            Assert.Equal(new Vector2(24, 14), new Vector2(second.Left, second.Width));
            UnityEngine.Object.Destroy(bar.gameObject);
        }

        /// <summary>
        /// Turns the mouse wheel by dy px (negative scrolls down) over a scroll view, as the input
        /// module sends it.
        /// </summary>
        private static void Wheel(UIRect view, float dy)
        {
            var data = new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, dy) };
            ExecuteEvents.Execute<IScrollHandler>(view.gameObject, data, (h, e) => h.OnScroll((PointerEventData)e));
        }

        /// <summary>
        /// The topmost object of the view's own screen (its root) that a pointer at the view's
        /// centre reaches, past what other tests left; a root view's top-left corner is at the
        /// screen's centre.
        /// </summary>
        private static GameObject TopHitAtCentre(UIRect view)
        {
            var rect = view.RectTransform;
            var centre = (Vector2)(rect.TransformPoint(rect.rect.center) - rect.root.position) + new Vector2(Screen.width, Screen.height) / 2;
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = centre }, hits);
            return hits.First(hit => hit.gameObject.transform.root == rect.root).gameObject;
        }

        /// <summary>
        /// Makes the new-features screen's feature rows, whose type only the screen's subclasses
        /// can name.
        /// </summary>
        private abstract class NewFeatureRows : AppUpdatedScreenBase
        {
            public static UIView Create(Transform parent, string featureName)
            {
                var row = UIRect.Create<FeatureButton>(parent);
                row.Label.Text = featureName;
                return row;
            }
        }

        /// <summary>
        /// A frame more than the row's 0.05 s edit-start window after the last one, with the
        /// settings' per-frame check of the edited row, then a left click as the standalone input
        /// module sends it: the selection dropped when it is elsewhere, pointer down (a Selectable
        /// selects itself), up and click.
        /// </summary>
        private static void Click(GameObject target)
        {
            Thread.Sleep(60);
            EngineHost.Frame();
            SettingsItem.UpdateNavigationForTvOS();
            var system = EventSystem.current;
            var data = new PointerEventData(system) { button = PointerEventData.InputButton.Left };
            var selectHandler = target.GetComponentsInParent<ISelectHandler>().Cast<Component>().First().gameObject;
            if (selectHandler != system.currentSelectedGameObject)
            {
                system.SetSelectedGameObject(null, data);
            }
            ExecuteEvents.Execute<IPointerDownHandler>(target, data, (h, e) => h.OnPointerDown((PointerEventData)e));
            ExecuteEvents.Execute<IPointerUpHandler>(target, data, (h, e) => h.OnPointerUp((PointerEventData)e));
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// Records a screen controller's lifecycle calls.
        /// </summary>
        private class RecordingScreenController : ScreenControllerBase
        {
            public List<bool> Appearances { get; } = new List<bool>();

            public int Closes { get; private set; }

            public override void OnAppear(bool pushed)
            {
                Appearances.Add(pushed);
            }

            public override void OnClose()
            {
                Closes++;
            }

            protected override void SingleInheritanceCertainty()
            {
            }
        }

        /// <summary>
        /// Records the thread each route selection is handled on.
        /// </summary>
        private class RouteSelectionRecorder : ViewController, IHandle<RouteSelectedMessage>
        {
            public List<int> Threads { get; } = new List<int>();

            public void Handle(RouteSelectedMessage message)
            {
                Threads.Add(Thread.CurrentThread.ManagedThreadId);
            }
        }

        private class AppearedRecorder : IHandle<ScreenAppearedMessage>
        {
            private readonly List<ScreenAppearedMessage> messages;

            public AppearedRecorder(List<ScreenAppearedMessage> messages)
            {
                this.messages = messages;
            }

            public void Handle(ScreenAppearedMessage message)
            {
                messages.Add(message);
            }
        }

        /// <summary>
        /// One section of rows of one height; items are taken from the list's pool first.
        /// </summary>
        private class NumberSource : IListViewDataSource
        {
            private readonly int rows;
            private readonly float height;

            public NumberSource(int rows, float height)
            {
                this.rows = rows;
                this.height = height;
            }

            public int Created { get; private set; }

            public int GetSectionCount(UIListView listView) => 1;

            public int GetRowCount(UIListView listView, int section) => rows;

            public UIListViewItem GetItem(UIListView listView, int section, int row)
            {
                var item = listView.GetRecycledItem("number");
                if (item == null)
                {
                    item = UIRect.Create<UIListViewItem>(null, "number");
                    item.RecycleId = "number";
                    Created++;
                }

                return item;
            }

            public void UpdateItem(UIListView listView, int section, int row)
            {
            }

            public float GetItemHeight(UIListView listView, int section, int row) => height;

            public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
            {
                autoDestroy = false;
                return null;
            }

            public float GetHeaderHeight(UIListView listView, int section) => 0;
        }
    }
}
