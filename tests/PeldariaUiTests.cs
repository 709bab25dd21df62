using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Dropdown;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Activity;
using Sydenor.UI.ChangeRoute.Routes;
using Tests;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests
{
    /// <summary>
    /// The PeldaRia.UI rules screens rest on: where anchors and margins put a view and how big a
    /// label makes itself; how the screen stack pushes, goes back and runs dialog actions; which
    /// rows a list shows, how it reuses their items, and what a dropdown choice reports.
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

            // The first commit's dialog button: its bottom-right corner on the middle of the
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

            // The first commit's duration pill: icon 10 px in, title ending 87 px before the right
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
            // The first commit's route card lays its profile image over its top half with Layout().
            var card = UIRect.Create<RouteViewDesktop>(null, "card");
            card.Size = new Vector2(284, 188);
            card.LayoutChildrenIfNeeded();

            var profile = card.transform.Find("profileImageView").GetComponent<UIRect>();
            Assert.Equal(Vector2.zero, profile.Position);
            Assert.Equal(new Vector2(284, 94), profile.Size);
        }

        [Fact]
        public void ViewControllersHandleMessagesOnTheMainThreadOnceThePublisherHasRun()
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

                // A refresh that ends on a worker thread after an API call.
                TestEngine.Run(Task.Run(() => messenger.PublishOnCurrentThread(new RouteSelectedMessage(2, null))));
                Assert.True(TestEngine.RunUntil(() => controller.Threads.Count == 2));
                Assert.Equal(new[] { mainThread, mainThread }, controller.Threads);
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

                second.OnEscape();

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
