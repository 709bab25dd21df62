/*
 * A base tile view that shows paged content split into tabs. It also drives the arrows, the page
 * dots, a waiting overlay and controller navigation. Subclasses register tabs with AddTabButton,
 * which adds an empty page list per tab. ProcessTabPages then fills a tab by calling the
 * subclass's CreatePage and SetPageData until no more data is reported, reusing page objects where
 * it can. Pages report waiting through WaitingScreen, a counter that shows the indicator and
 * blocks input; Update flags a timeout after ten seconds, and the navigation methods then return
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Node = global::Sydenor.UI.Common.Navigation.Node;

namespace Sydenor.UI.Dashboard.DashboardTile
{
    public abstract class DashboardTileView : UIView
    {
        /// <summary>
        /// Used as the top offset of the tab buttons and as the width of each arrow image.
        /// </summary>
        public const float Inset = 24;
        /// <summary>
        /// A ten second duration that Update compares against the time elapsed since the first
        /// outstanding waiting request.
        /// </summary>
        private static readonly TimeSpan TimeoutSeconds = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Upper bound on how many pages ProcessTabPages will ask SetPageData to fill for one tab.
        /// </summary>
        private const int MaxPagesPerTab = 100;
        private const float TabSpacing = 8;
        private const string PreviousButtonIcon = "Images/Icons/arrow-left";
        private const string NextButtonIcon = "Images/Icons/arrow-right";

        /// <summary>
        /// Time.time, as a TimeSpan, when the waiting counter went from 0 to 1; Zero means no
        /// timeout is being tracked.
        /// </summary>
        private TimeSpan waitingTime = TimeSpan.Zero;
        private bool showTabs = true;
        private readonly List<UIButton> tabButtons = new List<UIButton>();
        /// <summary>
        /// One list per tab, appended by AddTabButton, so index tabId here matches
        /// tabButtons[tabId]; element i is the page object for page i of that tab.
        /// </summary>
        private readonly List<List<TilePageView>> pages = new List<List<TilePageView>>();
        /// <summary>
        /// Set by Update once waiting outlasts TimeoutSeconds; while true, GetBaseNodes,
        /// UpdateNavigation, GetNavBox and NavBox all return empty results. Cleared when the last
        /// waiting request ends.
        /// </summary>
        private bool waitingTimeOuted;

        public int CurrentTabId { get; private set; }
        /// <summary>
        /// Invoked whenever the tile's navigable elements may have changed; requests raised by
        /// pages are forwarded through it as well.
        /// </summary>
        public Action NeedsNavigationUpdate;

        /// <summary>
        /// May return recyclablePage itself to reuse it; if it returns another object,
        /// GetOrCreatePage wires its callbacks and ProcessTabPages destroys the old one.
        /// </summary>
        protected abstract TilePageView CreatePage(int tabId, TilePageView recyclablePage);
        /// <summary>
        /// Returning false means pageId has no data, which ends filling for that tab; the page is
        /// then not added and gets trimmed.
        /// </summary>
        protected abstract bool SetPageData(TilePageView page, int tabId, int pageId);


        protected UILabel PlaceholderLabel;
        protected UIPageView PageView;
        protected UIPageControl PageControl;
        protected UIView BackgroundImageView;
        private UIWaitingIndicatorView waitingIndicator;
        private UIButton previousButton;
        private UIButton nextButton;
        /// <summary>
        /// Count of outstanding waiting requests; only the 0 to 1 and 1 to 0 transitions change the
        /// UI.
        /// </summary>
        private int waitingScreenCount;
        private string baseUiId;

        /// <summary>
        /// When true, ProcessTabPages keeps existing page objects and offers them to CreatePage;
        /// when false it destroys the tab's pages and builds new ones.
        /// </summary>
        protected virtual bool RecyclePages => true;

        protected TilePageView CurrentPage => PageView.PageCount <= 0 ? null : (TilePageView) PageView.GetCurrentPage();

        /// <summary>
        /// BackgroundImageView is created first because the label, the page view, the arrows and
        /// later the tabs are parented to it. The arrows are created after PageView under the same
        /// parent, so they sit later in sibling order and draw over it.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            BackgroundImageView = Create<UIView>(transform, $"{nameof(BackgroundImageView)}");
            BackgroundImageView.BackgroundColor = Colors.Black80;
            BackgroundImageView.SetCornerRadius(16);
            BackgroundImageView.MaskChildren = true;
            PlaceholderLabel = global::Sydenor.UI.Factories.LabelFactory.Create(BackgroundImageView.transform, 16, FontTypeFace.Proportional);
            PlaceholderLabel.name = nameof(PlaceholderLabel);


            PageView = Create<UIPageView>(BackgroundImageView.transform, $"{nameof(PageView)}");
            PageView.OnCurrentPageChanged.AddListener(pageId => OnCurrentPageChanged(pageId));
            PageControl = Create<UIPageControl>(transform, $"{nameof(PageControl)}");
            PageControl.ActiveColor = Colors.Yellow;
            PageControl.InactiveColor = Colors.White40;
            PageControl.Height = 32;
            waitingIndicator = Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(BackgroundImageView);

            previousButton = CreateArrowButton(false);
            nextButton = CreateArrowButton(true);
        }

        /// <summary>
        /// Tab analytics in InitAnalytics only cover tab buttons that exist when Start runs.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            InitAnalytics();
        }

        /// <summary>
        /// Adds the page control strip below the visible tile, e.g. a 400x300 tile gives a view of
        /// 400x332.
        /// </summary>
        public virtual void SetSizeByVisibleTile(Vector2 size)
        {
            Size = new Vector2(size.x, size.y + PageControl.Height);
        }


        /// <summary>
        /// Bottom = Height pins the page control to the bottom edge of this view.
        /// </summary>
        protected virtual void LayoutPageControl()
        {
            PageControl.Width = Width;
            PageControl.Bottom = Height;
        }

        protected virtual void LayoutBackground()
        {
            BackgroundImageView.Width = Width;
            // The background fills everything above the page control strip.
            BackgroundImageView.Height = Height - PageControl.Height;
        }

        /// <summary>
        /// Centres the active tabs horizontally with TabSpacing between them. E.g. Width 400 and
        /// two tabs of 80: left = (400 - 160 - 8) * 0.5 = 116, and the second tab starts at 116 +
        /// 80 + 8 = 204. With no active tabs the loop does nothing.
        /// </summary>
        protected virtual void LayoutTabButtons()
        {
            var activeTabs = tabButtons.Where(button => button.Active).ToList();
            var tabCount = activeTabs.Count;
            var tabsWidth = activeTabs.Sum(button => button.Width);
            var tabsLeft = (Width - tabsWidth - (tabCount - 1) * TabSpacing) * 0.5f;
            for (var index = 0; index < tabCount; index++)
            {
                activeTabs[index].Left = index == 0
                    ? tabsLeft
                    : activeTabs[index - 1].Right + TabSpacing;
                activeTabs[index].Top = Inset;
            }
        }

        /// <summary>
        /// Centres both arrows vertically on the background and insets them 10 units from the left
        /// and right edges.
        /// </summary>
        protected virtual void LayoutArrows()
        {
            previousButton.CenterY = nextButton.CenterY = BackgroundImageView.Height * 0.5f;

            previousButton.Left = 10;
            nextButton.Right = Width - 10;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Background sizing runs before the arrows, which read BackgroundImageView.Height; the
            // label and page view below copy the size just computed.
            LayoutBackground();
            LayoutPageControl();
            LayoutTabButtons();
            LayoutArrows();

            PlaceholderLabel.Size = BackgroundImageView.Size;
            PageView.Size = BackgroundImageView.Size;
            waitingIndicator.Size = Size;
        }

        /// <summary>
        /// The placeholder shows only when there are no pages and the waiting indicator is hidden.
        /// Arrows hide at the ends, e.g. with 3 pages on page 2 previous is active and next is not,
        /// since 2 &lt; 2 is false.
        /// </summary>
        protected virtual void UpdateState()
        {
            PlaceholderLabel.Active = PageView.PageCount == 0 && waitingIndicator.Hidden;
            PageControl.PageCount = PageView.PageCount;
            PageControl.Active = PageView.PageCount > 1;
            if (PageView.PageCount > 0)
            {
                PageControl.CurrentPage = PageView.CurrentPage;
            }

            previousButton.Active = PageView.PageCount != 0 && PageView.CurrentPage != 0;
            nextButton.Active = PageView.PageCount != 0 && PageView.CurrentPage < PageView.PageCount - 1;
        }

        protected override void Update()
        {
            base.Update();

            // Fires once per waiting period, because waitingTime is reset to Zero; the navigation
            // update lets the host rebuild without this tile's nodes.
            if (waitingTime != TimeSpan.Zero && TimeSpan.FromSeconds(Time.time) - waitingTime > TimeoutSeconds)
            {
                NeedsNavigationUpdate?.Invoke();
                waitingTime = TimeSpan.Zero;
                waitingTimeOuted = true;
            }
        }

        /// <summary>
        /// Rebuilds the page list of tabId. The caller must pass an id below pages.Count, since
        /// pages[tabId] is indexed without a check; negative ids are ignored. silent suppresses the
        /// OnPageChanged and OnPagesProcessed hooks, but state and navigation updates still run.
        /// </summary>
        protected void ProcessTabPages(int tabId, int pageId = 0, bool silent = false)
        {
            if (tabId < 0)
            {
                return;
            }

            // Read before the pages are removed, so it can be compared after ShowPage further
            // down.
            var prevPageId = PageView.CurrentPage;

            if (RecyclePages)
            {
                // Pages are detached from the page view without being destroyed, then deactivated
                // and reparented to this tile so they survive until reused.
                var recyclablePages = PageView.GetPages();
                PageView.RemoveAllPages(false);
                foreach (var recyclablePage in recyclablePages)
                {
                    if (recyclablePage != null)
                    {
                        recyclablePage.Active = false;
                        recyclablePage.Parent = transform;
                    }
                }
            }
            else
            {
                PageView.RemoveAllPages();
                foreach (var page in pages[tabId])
                {
                    if (page != null)
                    {
                        Destroy(page.gameObject);
                    }
                }

                pages[tabId].Clear();
            }

            // Each slot i offers the stored page, if any, to CreatePage. A new page is appended
            // when the slot was empty, or replaces the stored page, which is then destroyed.
            // Filling stops at the first page SetPageData rejects or at MaxPagesPerTab.
            var pageCount = 0;
            for (var i = 0; i < MaxPagesPerTab; i++)
            {
                var recPage = i < pages[tabId].Count ? pages[tabId][i] : null;
                var page = GetOrCreatePage(tabId, recPage);
                if (recPage == null)
                {
                    pages[tabId].Add(page);
                }
                else if (page != recPage)
                {
                    Destroy(recPage.gameObject);
                    pages[tabId][i] = page;
                }

                page.name = $"TilePage_{tabId}_{i}";
                page.Active = true;
                if (!SetPageData(page, tabId, i))
                {
                    break;
                }

                PageView.AddPage(page);
                pageCount++;
            }

            var pagesList = pages[tabId];

            // Removes surplus pages from the end so RemoveAt keeps the remaining indices valid.
            // E.g. with 5 stored pages and SetPageData failing at i = 3, pageCount is 3 and pages
            // 4 and 3 are destroyed.
            for (var i = pagesList.Count - 1; i >= pageCount; i--)
            {
                if (pagesList[i] != null)
                {
                    Destroy(pagesList[i].gameObject);
                }

                pagesList.RemoveAt(i);
            }

            // Only the current tab is shown. An out-of-range pageId falls back to 0, e.g. a
            // refresh on page 4 after the data shrank to 3 pages shows page 0.
            if (PageView.PageCount > 0 && tabId == CurrentTabId)
            {
                if (pageId >= PageView.PageCount)
                {
                    pageId = 0;
                }

                PageView.ShowPage(pageId);

                // Same index as before: OnCurrentPageChanged is called here directly, so state and
                // hooks are refreshed even when the shown index did not change.
                if (prevPageId == pageId)
                {
                    OnCurrentPageChanged(pageId, silent);
                }
            }

            UpdateState();
            if (!silent)
            {
                OnPagesProcessed();
            }

            // An empty tab has no page nodes, so navigation must be rebuilt.
            if (PageView.PageCount == 0)
            {
                NeedsNavigationUpdate?.Invoke();
            }
        }

        /// <summary>
        /// Reruns page processing for the current tab and tries to keep the current page index.
        /// </summary>
        public void Refresh(bool silent = false)
        {
            ProcessTabPages(CurrentTabId, PageView.CurrentPage, silent);
        }

        /// <summary>
        /// Reference counted: true, true, false leaves the indicator up, and the next false hides
        /// it. The first request starts the timeout clock and blocks input; the call that drops the
        /// count from 1 to 0 undoes this and clears the timeout flag. Extra false calls at 0 are
        /// clamped and change nothing.
        /// </summary>
        public void WaitingScreen(bool active)
        {
            if (waitingScreenCount == 0 & active)
            {
                waitingTime = TimeSpan.FromSeconds(Time.time);
                waitingIndicator.Show();
                SetInteractable(false);
            }
            else if (waitingScreenCount == 1 && !active)
            {
                SetInteractable(true);
                waitingIndicator.Hide();
                waitingTime = TimeSpan.Zero;
                waitingTimeOuted = false;
                NeedsNavigationUpdate?.Invoke();
            }

            waitingScreenCount += active ? 1 : -1;
            if (waitingScreenCount < 0)
            {
                waitingScreenCount = 0;
            }
        }


        /// <summary>
        /// Applies to the arrows, every tab button and the pages of all tabs, including detached
        /// recycled ones; pages reported as destroyed are skipped.
        /// </summary>
        public virtual void SetInteractable(bool value)
        {
            previousButton.Interactable = nextButton.Interactable = value;
            tabButtons.ForEach(tab => tab.Interactable = value);
            pages.ForEach(tabPages => tabPages.ForEach(page =>
            {
                if (!page.IsDestroyed())
                {
                    page.SetInteractable(value);
                }
            }));
        }

        /// <summary>
        /// Does nothing when the state is unchanged. Relayout is requested only when showing, since
        /// LayoutTabButtons places only active buttons.
        /// </summary>
        public void ShowTabButtons(bool active)
        {
            if (active == showTabs)
            {
                return;
            }

            showTabs = active;
            tabButtons.ForEach(button => button.Active = active);
            if (active)
            {
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Ignored while tabs are hidden globally or the id is out of range. If the current tab's
        /// button ends up inactive, the first active tab is shown; if none is active, CurrentTabId
        /// is left as is.
        /// </summary>
        protected void SetTabButtonVisibility(int tabId, bool active)
        {
            if (tabId >= tabButtons.Count || !showTabs)
            {
                return;
            }

            if (tabButtons[tabId].Active != active)
            {
                NeedsLayoutChildren = true;
            }

            tabButtons[tabId].Active = active;

            if (!tabButtons[CurrentTabId].Active)
            {
                var tabButton = tabButtons.FirstOrDefault(button => button.Active);
                if (tabButton)
                {
                    ShowTab(tabButtons.IndexOf(tabButton));
                    NeedsLayoutChildren = true;
                }
            }
        }

        /// <summary>
        /// Runs for page-view page changes and for the direct call in ProcessTabPages.
        /// </summary>
        private void OnCurrentPageChanged(int pageId, bool silent = false)
        {
            UpdateState();
            if (!silent)
            {
                OnPageChanged(pageId);
            }

            NeedsNavigationUpdate?.Invoke();
        }

        protected virtual void OnPageChanged(int pageId)
        {
        }

        /// <summary>
        /// The first tab gets the selected colour, matching CurrentTabId's default of 0. tabId is
        /// copied to a local before the lambda so each listener keeps its own index. Adding an
        /// empty page list keeps pages and tabButtons aligned; the image height is 0 when no icon
        /// path is given.
        /// </summary>
        protected UIButton AddTabButton(string label, string iconPath = null)
        {
            var tabButton = ButtonFactory.CreateWhite(BackgroundImageView.transform, label, Resources.Load<Sprite>(iconPath), size: ButtonSize.Small, style: ButtonStyle.Plain);
            tabButton.Image.Color = Colors.Black;
            tabButton.BackgroundColor = tabButtons.Count == 0 ? Colors.Yellow : Colors.White;
            tabButton.Image.Height = iconPath != null ? 16 : 0;
            tabButton.name = "TabButton" + tabButtons.Count;
            tabButton.MinWidth = 0;
            tabButton.LeftInset = tabButton.RightInset = 8;
            tabButton.SetPreferredWidth();
            var tabId = tabButtons.Count;
            tabButton.OnClick.AddListener(() => ShowTab(tabId));
            tabButtons.Add(tabButton);
            waitingIndicator.SetAsLastSibling();
            NeedsLayoutChildren = true;
            pages.Add(new List<TilePageView>());
            return tabButton;
        }

        protected virtual void OnPagesProcessed()
        {
        }

        protected virtual void OnTabChange(int tabId, bool silent)
        {
        }

        /// <summary>
        /// Registers the active arrows and tabs with navigation and returns them with the current
        /// page's box. Every element is null while timed out.
        /// </summary>
        public (Node, Node, List<Node>, Node, Node, Node.NavBox) GetBaseNodes(UINavigation navigation)
        {
            if (waitingTimeOuted)
            {
                return (null, null, null, null, null, null);
            }

            var previousNode = previousButton.Active ? navigation.Add(previousButton.ButtonComponent) : null;
            var nextNode = nextButton.Active ? navigation.Add(nextButton.ButtonComponent) : null;
            var tabNodes = tabButtons.Where(b => b.Active).Select(b => navigation.Add(b.ButtonComponent)).ToList();
            var firstTabNode = tabNodes.Count > 0 ? tabNodes[0] : null;
            var lastTabNode = tabNodes.Count > 0 ? tabNodes[^1] : null;
            var nav = NavigationCurrentPage(navigation);
            return (previousNode, nextNode, tabNodes, firstTabNode, lastTabNode, nav);
        }

        /// <summary>
        /// Chains the tabs left to right; the outer ends lead to the surrounding left and right
        /// nodes, and every tab shares the same up and down targets.
        /// </summary>
        protected virtual void NavigationTabs(List<Node> tabNodes, Node.NavBox surroundings)
        {
            for (var i = 0; i < tabNodes.Count; i++)
            {
                tabNodes[i]
                    .Left(i == 0 ? surroundings.Left : tabNodes[i - 1])
                    .Right(i == tabNodes.Count - 1 ? surroundings.Right : tabNodes[i + 1])
                    .Up(surroundings.Top)
                    .Down(surroundings.Bottom);
            }
        }

        /// <summary>
        /// Returns an empty box unless the current page index exists in the stored list of the
        /// current tab.
        /// </summary>
        protected virtual Node.NavBox NavigationCurrentPage(UINavigation navigation)
        {
            var result = new Node.NavBox();
            if (PageView.PageCount > 0 && pages.Count > CurrentTabId && pages[CurrentTabId].Count > PageView.CurrentPage)
            {
                result = pages[CurrentTabId][PageView.CurrentPage].Navigation(navigation);
            }

            return result;
        }

        public void UpdateNavigation(UINavigation navigation, Node.NavBox surroundings = null)
        {
            if (waitingTimeOuted)
            {
                return;
            }

            Navigation(navigation, surroundings);
        }

        public Node.NavBox GetNavBox(UINavigation navigation)
        {
            if (waitingTimeOuted)
            {
                return null;
            }

            return NavBox(navigation);
        }

        /// <summary>
        /// Links the current page, the tabs and the arrows to each other. Each link falls back
        /// along a chain of ?? to the next available neighbour and finally to surroundings. The
        /// page sees the first tab above it and the arrows at its sides.
        /// </summary>
        protected virtual void Navigation(UINavigation navigation, Node.NavBox surroundings = null)
        {
            surroundings ??= new Node.NavBox();
            var (previousNode, nextNode, tabNodes, firstTabNode, lastTabNode, currentPageBox) = GetBaseNodes(navigation);

            if (PageView.PageCount > 0)
            {
                pages[CurrentTabId][PageView.CurrentPage]
                    .SetSurrounding(navigation, new Node.NavBox(
                        firstTabNode ?? surroundings.Top,
                        nextNode ?? surroundings.Right,
                        surroundings.Bottom,
                        previousNode ?? surroundings.Left
                    ));
            }

            NavigationTabs(tabNodes, new Node.NavBox(
                surroundings.Top,
                nextNode ?? surroundings.Right,
                currentPageBox.Bottom ?? surroundings.Bottom,
                previousNode ?? surroundings.Left
            ));
            // The first and last tabs are then pointed down at the arrow on their side, overriding
            // the shared down target set by NavigationTabs.
            firstTabNode?.Down(previousNode ?? currentPageBox.Top ?? surroundings.Bottom);
            lastTabNode?.Down(nextNode ?? currentPageBox.Top ?? surroundings.Bottom);
            previousNode
                ?.Left(surroundings.Left)
                .Right(currentPageBox.Left ?? firstTabNode ?? nextNode ?? surroundings.Right)
                .Up(firstTabNode ?? surroundings.Top)
                .Down(currentPageBox.Bottom ?? surroundings.Bottom);
            nextNode
                ?.Left(currentPageBox.Right ?? lastTabNode ?? previousNode ?? surroundings.Left)
                .Right(surroundings.Right)
                .Up(lastTabNode ?? surroundings.Top)
                .Down(currentPageBox.Bottom ?? surroundings.Bottom);
        }

        /// <summary>
        /// Outer edge nodes a parent can link to. Each side takes the first element that exists,
        /// e.g. with no tabs or arrows all four sides come from the current page's box.
        /// </summary>
        protected virtual Node.NavBox NavBox(UINavigation navigation)
        {
            if (waitingTimeOuted)
            {
                return new Node.NavBox();
            }

            var (previousNode, nextNode, _, firstTabNode, lastTabNode, currentPageBox) = GetBaseNodes(navigation);

            return new Node.NavBox(
                firstTabNode ?? previousNode ?? currentPageBox.Top ?? nextNode,
                nextNode ?? currentPageBox.Right ?? lastTabNode ?? previousNode,
                currentPageBox.Bottom ?? previousNode ?? nextNode ?? firstTabNode,
                previousNode ?? currentPageBox.Left ?? firstTabNode ?? nextNode
            );
        }

        /// <summary>
        /// Callbacks are wired only for newly created pages; a returned recyclable page keeps the
        /// callbacks it got when it was created.
        /// </summary>
        private TilePageView GetOrCreatePage(int tabId, TilePageView recPage)
        {
            var page = CreatePage(tabId, recPage);
            if (page == recPage)
            {
                return page;
            }

            page.WaitingStateChanged = WaitingScreen;
            page.NeedsNavigationUpdate = () => NeedsNavigationUpdate?.Invoke();
            return page;
        }

        /// <summary>
        /// Sets the current tab and highlights its button; loading pages is left to OnTabChange
        /// overrides, since this method does not call ProcessTabPages.
        /// </summary>
        protected void ShowTab(int tabId, bool silent = false)
        {
            CurrentTabId = tabId;
            for (var i = 0; i < tabButtons.Count; i++)
            {
                tabButtons[i].BackgroundColor = i == tabId ? Colors.Yellow : Colors.White;
            }

            OnTabChange(tabId, silent);
        }

        private UIButton CreateArrowButton(bool next)
        {
            // The image is Inset x 48 = 24x48 and the button is 1.5 times that, 36x72. The button
            // starts hidden.
            var button = Create<UIButton>(BackgroundImageView.transform, next ? "arrowButtonNext" : "arrowButtonPrevious");
            button.AddComponent<MouseOverPointer>();
            button.BackgroundColor = Colors.Clear;
            button.Image.Size = new Vector2(Inset, 48);
            button.Size = button.Image.Size * 1.5f;
            button.Image.Sprite = Resources.Load<Sprite>(next ? NextButtonIcon : PreviousButtonIcon);
            button.Image.Color = Colors.Workouts.Light;
            button.CornerRadius = Vector4.one * 10;
            button.OnClick.AddListener(() => ChangePage(next));
            button.Hidden = true;
            return button;
        }

        private void ChangePage(bool forward)
        {
            if (forward)
            {
                PageView.ShowNextPage();
            }
            else
            {
                PageView.ShowPreviousPage();
            }
        }

        #region Analytics

        /// <summary>
        /// Any exception is logged as a warning and swallowed, so the tile keeps working without
        /// analytics.
        /// </summary>
        private void InitAnalytics()
        {
            try
            {
                CreateNextButtonAnalytics()?
                    .WithDisplayViewNameFnc(AnalyticsCurrentTabName);
                CreatePrevButtonAnalytics()?
                    .WithDisplayViewNameFnc(AnalyticsCurrentTabName);
                CreateTabAnalytics().ForEach(analytics => analytics
                    .WithDisplayViewNameFnc(AnalyticsCurrentTabName));
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Analytics cannot be initialized");
            }
        }

        public virtual object AnalyticsContentId()
        {
            return "N/A";
        }

        public virtual object AnalyticsCurrentTabName()
        {
            return AnalyticsTabName(CurrentTabId);
        }

        /// <summary>
        /// One-based, so the first page reports 1.
        /// </summary>
        public object AnalyticsCurrentPageId()
        {
            return PageView.CurrentPage + 1;
        }

        /// <summary>
        /// Defaults to "tab" plus the zero-based id, e.g. "tab0".
        /// </summary>
        protected virtual string AnalyticsTabName(int tabId)
        {
            return "tab" + tabId;
        }

        public virtual string AnalyticsBaseInteractionId()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Computed on first access and cached, so later reparenting under another screen is not
        /// reflected.
        /// </summary>
        public string BaseUiId => baseUiId ??= AnalyticsBaseUiId();

        /// <summary>
        /// Prefixes the enclosing screen's name when there is one, e.g. screen "Home" and type
        /// "NewsTile" give "Home/NewsTile".
        /// </summary>
        private string AnalyticsBaseUiId()
        {
            var id = "";
            var screen = GetComponentInParent<UIScreen>();
            if (screen != null)
            {
                id += screen.name + '/';
            }

            id += AnalyticsBaseInteractionId();
            return id;
        }

        private IInteractionAnalyticEvent CreateNextButtonAnalytics()
        {
            // With the defaults above this yields "NewsTile_Next" and "Home/NewsTile/nextButton".
            return nextButton
                .GetAnalytics()
                .Init(AnalyticsBaseInteractionId() + "_Next", BaseUiId + "/nextButton");
        }

        private IInteractionAnalyticEvent CreatePrevButtonAnalytics()
        {
            return previousButton
                .GetAnalytics()
                .Init(AnalyticsBaseInteractionId() + "_Previous", BaseUiId + "/previousButton");
        }

        /// <summary>
        /// A lazy iterator over the current tab buttons. Names use the zero-based tab name while
        /// paths are one-based, e.g. tab 0 gives "NewsTile_tab0" and ".../tabButton1".
        /// </summary>
        private IEnumerable<IInteractionAnalyticEvent> CreateTabAnalytics()
        {
            for (var tabId = 0; tabId < tabButtons.Count; tabId++)
            {
                var tabsButton = tabButtons[tabId];
                yield return tabsButton
                    .GetAnalytics()
                    .Init(
                        $"{AnalyticsBaseInteractionId()}_{AnalyticsTabName(tabId)}",
                        $"{BaseUiId}/tabButton{tabId + 1}"
                    );
            }
        }

        #endregion
    }
}
