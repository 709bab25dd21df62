/*
 * Tracks which selectable control on a screen has keyboard or remote focus and draws a highlight
 * container over it. Controls are registered into Map, keyed by their UIRect, through Add or
 * GetNode. UpdateTopology turns Map into explicit navigation links and a tab order sorted by node
 * index. Each frame, Update keeps the EventSystem selection and Selected in step, and switches
 * navigation on or off by platform mode and input kind. When focus changes, it plays a click,
 * scrolls the enclosing list or scroll view, and moves or animates the cached container onto the
 * target. Selected is the newest still-valid entry of a history list, falling back to Default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using NLog;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Sounds;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI.ListView;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigation : UIBehaviour
    {
        /// <summary>
        /// Always keeps the highlight shown whenever the screen changes or nothing is selected;
        /// KeysOnly starts switched off and follows keyboard versus mouse input; Never also
        /// disables the component in Awake.
        /// </summary>
        private enum NavigationMode
        {
            Always,
            KeysOnly,
            Never,
        }

        /// <summary>
        /// FocusChanged is raised after Selected and the scroll position are updated but before the
        /// container moves; BeforeContainerMove is raised only when the container's own
        /// BeforeContainerMove returns true, just before positioning.
        /// </summary>
        public Action FocusChanged;
        public Action BeforeContainerMove;

        public bool UseScrollViewHack = true;
        public bool AnimateTransition = true;
        public float AnimationDuration = 0.13f;
        /// <summary>
        /// A jump of this distance or more between the container's current and target position
        /// snaps instead of animating.
        /// </summary>
        public int MaxAnimatedDistance = 500;
        public static readonly Color DefaultBaseColor = Colors.Blue;

        /// <summary>
        /// These margins widen the rect given to ScrollTo in HackScrollView. With the defaults, an
        /// item at (10,20) of size (100,30) gives a rect at (9,19) of size (102,32), one unit of
        /// margin on each side.
        /// </summary>
        public Vector2 ListLeftUpOverScroll = DefaultScrollViewNavigationLeftUpOverScroll;
        public Vector2 ListRightDownOverScroll = DefaultScrollViewNavigationRightDownOverScroll;
        private static readonly Vector2 DefaultScrollViewNavigationLeftUpOverScroll = new Vector2(-1f, -1f);
        private static readonly Vector2 DefaultScrollViewNavigationRightDownOverScroll = new Vector2(1f, 1f);


        private readonly UINavigationContainerCache containerCache = new UINavigationContainerCache();
        private UINavigationContainer currentContainer;

        /// <summary>
        /// Keys are UIRect components and values are Node; insertion order is kept. HistoryLast
        /// also checks membership here, so removing a rect makes its history entry invalid.
        /// </summary>
        public readonly OrderedDictionary Map = new OrderedDictionary();

        /// <summary>
        /// Reading walks the history from the newest entry and drops invalid ones. Writing moves
        /// the node to the end of the history, so the node appears there only once.
        /// </summary>
        public Node Selected
        {
            get { return HistoryLast(); }
            private set { HistoryPush(value); }
        }
        public Node Default { get; set; }

        private static NLog.ILogger Log = SydenorLogger.GetLogger();
        private GameObject selectedGameObject;
        private static UIScreen currentScreen;
        private Vector2 lastPosition;
        public int Count => Map.Count;

        public float PositionZ;

        private List<Node> tabMap = new List<Node>();
        private SoundsController soundsController;

        /// <summary>
        /// Recomputed on every read. The IsLorvavoApp build and mobile get Never, tvOS gets Always,
        /// and every other platform gets KeysOnly.
        /// </summary>
        private static NavigationMode mode
        {
            get
            {
                if (BuildConfig.GetInstance().IsLorvavoApp)
                {
                    return NavigationMode.Never;
                }
                switch (UIScreenUtil.Platform())
                {
                    case PlatformType.Mobile:
                        return NavigationMode.Never;
                    case PlatformType.TvOS:
                        return NavigationMode.Always;
                    default:
                        return NavigationMode.KeysOnly;
                }
            }
        }

        private bool isNavigationEnabled = true;

        /// <summary>
        /// Pushes the flag to every node only on an actual change, but always toggles the current
        /// container, so repeated sets still refresh the highlight.
        /// </summary>
        private bool NavigationEnabled
        {
            get => isNavigationEnabled;
            set
            {
                if (isNavigationEnabled != value)
                {
                    isNavigationEnabled = value;
                    foreach (DictionaryEntry item in Map)
                    {
                        ((Node) item.Value).Enable = value;
                    }
                }
                ToggleCurrentContainer(value);
            }
        }

        /// <summary>
        /// A rect that is already registered returns its existing node, so repeated calls are
        /// idempotent. A new node gets the container shared by its type through the cache. That
        /// container is hidden until focus reaches the node and is given a chance to set itself up
        /// through InitSubItems.
        /// </summary>
        public Node Add(Selectable selectable, string type = null, bool tabNavigation = true,
            Color? baseColor = null, bool isVisible = false)
        {
            // With isVisible set, a control that is hidden gets no node.
            if (selectable == null || isVisible && !selectable.gameObject.activeInHierarchy)
            {
                return null;
            }
            UIRect uiRect = selectable.GetComponent<UIRect>();
            if (Map.Contains(uiRect))
            {
                return (Node) Map[uiRect];
            }
            Node node = new Node(this, selectable, type, tabNavigation, baseColor);
            Map.Add(uiRect, node);
            UINavigationContainer container = GetContainer(node);
            container.Active = false;
            container.InitSubItems(node);
            return node;
        }

        public void Clear()
        {
            Map.Clear();
        }

        /// <summary>
        /// In KeysOnly navigation stays off until a key is pressed. In Never the component is also
        /// disabled, so Update never runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            soundsController = FindObjectOfType<SoundsController>();

            switch (mode)
            {
                case NavigationMode.KeysOnly:
                    NavigationEnabled = false;
                    break;
                case NavigationMode.Never:
                    enabled = false;
                    NavigationEnabled = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Call after the nodes are registered. Links are keyed by Node.Index, so two nodes with
        /// the same Index make ToDictionary throw. With no history and no Default, it logs a
        /// warning and turns navigation off.
        /// </summary>
        public void UpdateTopology()
        {
            List<Node> nodes = new List<Node>();
            foreach (DictionaryEntry item in Map)
            {
                Node node = (Node) item.Value;

                nodes.Add(node);
            }

            List<Selectable> allSelectables = nodes.Select(o => o.Selectable).ToList();
            Dictionary<int, NavigationConnection> directions =
                nodes.ToDictionary(node => node.Index, node => node.Connections);

            tabMap = nodes.Where(node => node.TabNavigation).ToList();
            // The tab order follows Index, not registration order.
            tabMap.Sort((a, b) => a.Index.CompareTo(b.Index));

            GetScreen().SetExplicitNavigation(allSelectables, directions);

            if (Selected)
            {
                UINavigationContainer container = GetContainer(Selected);
                UIView view = Selected.Rect as UIView;

                container.UpdateCornerRadius(view ?? null);
            }
            else
            {
                Log.Warn("Navigation: no default node set");
                NavigationEnabled = false;
            }
        }

        /// <summary>
        /// While a dropdown item that is active in the hierarchy is focused, Tab stays on it.
        /// Otherwise it wraps: with 3 tab nodes and Selected at position 2, (2+1)%3 gives 0. A
        /// Selected node missing from tabMap gives IndexOf -1, so the first entry is chosen.
        /// </summary>
        private Node GetNextTabItem()
        {
            if (tabMap.Count == 0)
                return null;
            UIDropdownItem ddItem = Selected.Rect as UIDropdownItem;
            if (ddItem != null && ddItem.ActiveInHierarchy)
                return Selected;
            int j = (tabMap.IndexOf(Selected) + 1) % tabMap.Count;

            return tabMap[j];
        }

        /// <summary>
        /// Containers are created under this transform, so their parent is this component, and
        /// UINavigationContainer.GetNavigation depends on that.
        /// </summary>
        private UINavigationContainer GetContainer(Node node)
        {
            if (node.IsDestroyed())
            {
                return null;
            }

            return containerCache.GetContainer(node, transform);
        }

        private void ToggleCurrentContainer(bool active)
        {
            UINavigationContainer container = Selected ? GetContainer(Selected) : null;
            if (container)
            {
                container.Active = active;
            }
        }

        /// <summary>
        /// Unknown rects are registered on demand with default options. If the rect has no
        /// Selectable, Add stores nothing and the OrderedDictionary indexer yields null.
        /// </summary>
        public Node GetNode(UIRect rect)
        {
            if (rect == null)
            {
                return null;
            }
            if (!Map.Contains(rect))
            {
                Add(rect.GetComponent<Selectable>());
            }
            return (Node) Map[rect];
        }

        /// <summary>
        /// Clearing the history makes Selected fall back to Default.
        /// </summary>
        public void Deselect()
        {
            history.Clear();
            NavigationEnabled = false;
            EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// The on-top check comes first: while another screen covers this one, the highlight is
        /// hidden and no input is handled. The steps after it stop when deselection ends the frame,
        /// nothing is selected, or no position can be found.
        /// </summary>
        protected void Update()
        {
            if (!Selected)
                return;

            EventSystem eventSystem = EventSystem.current;

            if (eventSystem == null)
                return;

            UIScreen screen = GetScreen();
            if (screen == null || !screen.IsOnTop)
            {
                ToggleCurrentContainer(false);
                return;
            }
            HandleScreenChanged(screen);
            HandleTabInput(eventSystem);
            HandleNavigationActivation(eventSystem);

            GameObject currentSelectedGameObject = GetSelectedFromEventSystem(eventSystem);

            if (HandleDeselect(eventSystem, ref currentSelectedGameObject) || currentSelectedGameObject == null)
            {
                return;
            }

            if (!TryGetSelectedPosition(currentSelectedGameObject, screen, out var position))
            {
                return;
            }

            HandleSelectedChanged(currentSelectedGameObject, position);
        }

        private void HandleScreenChanged(UIScreen screen)
        {
            // currentScreen is static, so the change is detected across all UINavigation instances
            // sharing it.
            if (screen != currentScreen)
            {
                currentScreen = screen;
                ScreenChanged();
            }
        }

        private void ScreenChanged()
        {
            // Restores the EventSystem selection to the remembered node when returning to a
            // screen.
            if (Selected != null && !Selected.IsDestroyed())
            {
                EventSystem.current.SetSelectedGameObject(Selected.Selectable.gameObject);
                if (mode == NavigationMode.Always)
                {
                    GetContainer(Selected).Active = true;
                }
            }
        }

        /// <summary>
        /// Tab turns navigation on in every mode, including KeysOnly.
        /// </summary>
        private void HandleTabInput(EventSystem eventSystem)
        {
            if (!Input.GetKeyDown(KeyCode.Tab))
            {
                return;
            }

            Node item = GetNextTabItem();
            if (item == null)
                return;
            NavigationEnabled = true;
            eventSystem.SetSelectedGameObject(item.Rect.gameObject);
        }

        /// <summary>
        /// Only in KeysOnly: a held mouse button or any scroll turns navigation off and adopts the
        /// clicked control as Selected; a navigation key turns it back on.
        /// </summary>
        private void HandleNavigationActivation(EventSystem eventSystem)
        {
            if (mode == NavigationMode.KeysOnly)
            {
                if (Input.GetMouseButton(0) || Input.mouseScrollDelta.x != 0f || Input.mouseScrollDelta.y != 0f)
                {
                    NavigationEnabled = false;
                    if (eventSystem.currentSelectedGameObject != null)
                    {
                        // click selects rect
                        Selected = GetNode(eventSystem.currentSelectedGameObject.GetComponent<UIRect>());
                    }
                }
                else if (IsNavigationKeyPressed())
                {
                    NavigationEnabled = true;
                }
            }
        }

        /// <summary>
        /// When the EventSystem has lost its selection, or the selected object is inactive, the
        /// remembered Selected is reselected and read back.
        /// </summary>
        private GameObject GetSelectedFromEventSystem(EventSystem eventSystem)
        {
            GameObject currentSelectedGameObject = eventSystem.currentSelectedGameObject;
            if (currentSelectedGameObject == null || !currentSelectedGameObject.activeInHierarchy)
            {
                if (Selected != null)
                {
                    eventSystem.SetSelectedGameObject(Selected.Selectable.gameObject);
                    currentSelectedGameObject = eventSystem.currentSelectedGameObject;
                }
            }

            return currentSelectedGameObject;
        }

        /// <summary>
        /// Returning true means Update should stop for this frame. That happens when navigation is
        /// off or nothing is selected, the mode is not Always, and no navigation key was pressed.
        /// Otherwise ReEnable runs and the caller's object is refreshed through the ref parameter.
        /// </summary>
        private bool HandleDeselect(EventSystem eventSystem, ref GameObject currentSelectedGameObject)
        {
            if (NavigationEnabled)
            {
                if (currentSelectedGameObject != null)
                {
                    return false;
                }
            }

            if (mode == NavigationMode.Always || IsNavigationKeyPressed())
            {
                ReEnable();
                currentSelectedGameObject = eventSystem.currentSelectedGameObject;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Success also turns navigation on. On failure the position is set to
        /// UIRect.InactivePosition.
        /// </summary>
        private bool TryGetSelectedPosition(GameObject selected, UIRect screen, out Vector2 position)
        {
            UIRect uiRect = selected.GetComponent<UIRect>();

            if (uiRect && uiRect.TryGetPositionInParent(screen, out position))
            {
                NavigationEnabled = true;
                return true;
            }

            position = UIRect.InactivePosition;
            return false;
        }

        /// <summary>
        /// The click sounds only when moving from one selected object to another, not on the first
        /// selection. A changed position alone, such as after scrolling, still repositions the
        /// highlight without a sound.
        /// </summary>
        private void HandleSelectedChanged(GameObject selected, Vector2 position)
        {
            if (selectedGameObject != null)
            {
                if (selected != selectedGameObject)
                {
                    soundsController.PlayClick();
                }
            }
            if (selected != selectedGameObject || position != lastPosition)
            {
                lastPosition = position;
                selectedGameObject = selected;
                // mouse hover selects rect
                Selected = GetNode(selected.GetComponent<UIRect>());

                HackScrollView();

                FocusChanged?.Invoke();
                FocusChange();
            }
        }

        /// <summary>
        /// Scrolls the nearest scroll view so that the whole list row, or the control itself when
        /// there is no row, is visible with the over-scroll margins.
        /// </summary>
        private void HackScrollView()
        {
            if (!UseScrollViewHack)
            {
                return;
            }

            UIRect selectedRect = Selected.Rect;

            if (selectedRect == null)
            {
                return;
            }

            UIScrollView scrollView = selectedRect.GetComponentInParent<UIScrollView>();
            if (scrollView != null)
            {
                UIListViewItem listRect = selectedRect.GetComponentInParent<UIListViewItem>();
                UIRect scrollParent = listRect ?? selectedRect;

                if (scrollParent.TryGetPositionInParent(scrollView.Content, out var position))
                {
                    Rect rectWithOverscroll = new Rect(position + ListLeftUpOverScroll,
                        scrollParent.Size - ListLeftUpOverScroll + ListRightDownOverScroll);
                    scrollView.ScrollTo(rectWithOverscroll, false);
                }
            }
        }

        /// <summary>
        /// Setting lastPosition to negative infinity makes the next HandleSelectedChanged treat the
        /// selection as changed, so the container is repositioned even on the same object.
        /// </summary>
        private void ReEnable()
        {
            GameObject selectedGameObject = Default.Rect.gameObject;
            if (Selected != null && Selected.Rect.gameObject != null)
            {
                selectedGameObject = Selected.Rect.gameObject;
            }
            EventSystem.current?.SetSelectedGameObject(selectedGameObject);
            NavigationEnabled = true;
            lastPosition = Vector2.negativeInfinity;
        }

        private bool IsNavigationKeyPressed()
        {
            return Input.GetKeyDown(KeyCode.LeftArrow)
                   || Input.GetKeyDown(KeyCode.RightArrow)
                   || Input.GetKeyDown(KeyCode.UpArrow)
                   || Input.GetKeyDown(KeyCode.DownArrow)
                   || Input.GetKeyDown(KeyCode.Space)
                   || Input.GetKeyDown(KeyCode.JoystickButton14)
                   || Input.GetKeyDown(KeyCode.Tab);
        }

        /// <summary>
        /// Grows the rect upward by the top offset and its height by both offsets. An item at y=200
        /// with height 50, top offset 20 and bottom offset 30 scrolls to a rect at y=180 with
        /// height 100.
        /// </summary>
        private void HandleWorkoutScreenScroll(BaseWorkoutScreen workoutScreen)
        {
            UIRect uiRect = Selected?.Rect;
            UIScrollView rectWorkoutScroll = workoutScreen.GetMainScrollView();

            if (uiRect != null && rectWorkoutScroll != null &&
                uiRect.TryGetPositionInParent(rectWorkoutScroll.Content, out var position))
            {
                float topY = position.y - workoutScreen.VerticallScrollOffsetTop;
                float bottomHeight = uiRect.Height + workoutScreen.VerticallScrollOffsetTop + workoutScreen.VerticallScrollOffsetBottom;

                Rect elementRect = new Rect(position.x, topY, uiRect.Width, bottomHeight);

                rectWorkoutScroll.ScrollTo(elementRect, false);
            }
        }

        /// <summary>
        /// All cached containers are hidden first, then only the one for Selected's type is shown
        /// again, since different node types use different containers.
        /// </summary>
        protected virtual void FocusChange()
        {
            BaseWorkoutScreen workoutScreen = GetComponentInParent<BaseWorkoutScreen>();
            if (workoutScreen != null)
            {
                HandleWorkoutScreenScroll(workoutScreen);
            }

            containerCache.HideCachedContainers();

            if (selectedGameObject)
            {
                UINavigationContainer container = GetContainer(Selected);

                if (!container)
                {
                    return;
                }

                container.Active = NavigationEnabled;
                container.NeedsLayoutChildren = true;

                Transform container_transform = container.transform;
                Transform item_transform = GetItemRoot(Selected.Rect.transform);
                if (item_transform)
                {
                    // When the item's root has the higher sibling index, the container moves just
                    // past it; for example, item 4 and container 2 put the container at 5, later
                    // in draw order.
                    int itemIndex = item_transform.GetSiblingIndex();
                    int containerIndex = container_transform.GetSiblingIndex();
                    if (itemIndex > containerIndex)
                    {
                        container_transform.SetSiblingIndex(itemIndex + 1);
                    }
                }
                if (container.BeforeContainerMove(Selected))
                {
                    ScrollInScrollableView();

                    BeforeContainerMove?.Invoke();
                    UpdatePositionAndSize(container);
                }

                // Remembered so the next focus change can start its animation from this
                // container's rect or hide it.
                currentContainer = container;
            }
            else if (currentContainer)
            {
                currentContainer.Active = false;
            }
        }

        /// <summary>
        /// List views are tried first. TryUpdateListView returns true for any item inside a list
        /// view, so the scroll view path is skipped for those items.
        /// </summary>
        private void ScrollInScrollableView()
        {
            if (Selected.Rect == null)
            {
                return;
            }

            if (TryUpdateListView())
            {
                return;
            }

            TryUpdateScrollView();
        }

        private bool TryUpdateListView()
        {
            UIListViewItem listViewItem = Selected.Rect as UIListViewItem;

            if (listViewItem == null)
            {
                return false;
            }

            UIListView uiListView = Selected.Rect.GetComponentInParent<UIListView>();

            if (uiListView == null)
            {
                return false;
            }

            if (uiListView.VisibleItems.Contains(listViewItem))
            {
                return true;
            }

            ListViewPath path = uiListView.GetPath(listViewItem);

            // MinValue means the list view has no path for the item, so nothing scrolls.
            if (path != ListViewPath.MinValue)
            {
                uiListView.ScrollToPath(path, 0.5f, false);
            }

            return true;
        }

        private void TryUpdateScrollView()
        {
            UIScrollView uiScrollView = Selected.Rect.GetComponentInParent<UIScrollView>();

            if (uiScrollView != null)
            {
                // Scrolling happens only when the selected rect is not active in the hierarchy.
                if (Selected.Rect.ActiveInHierarchy)
                {
                    return;
                }

                if (Selected.Rect.TryGetPositionInParent(uiScrollView.Content, out var position))
                {
                    uiScrollView.ScrollTo(new Rect(position, Selected.Rect.Size), false);
                }
            }
        }

        /// <summary>
        /// The size is scaled by the target's scale, so size (50,20) at scale (2,1) becomes
        /// (100,20). When the container type changes, the new container starts from the old one's
        /// rect, so the highlight appears to travel from the previous control.
        /// </summary>
        private void UpdatePositionAndSize(UINavigationContainer container)
        {
            UIRect target = container.TargetUIItem();

            Vector2 targetSize = new Vector2(target.Size.x * target.Scale.x, target.Size.y *  target.Scale.y);

            target.TryGetPositionInParent(GetScreen(), out var targetPosition);
            if (currentContainer && currentContainer != container)
            {
                container.Position = currentContainer.Position;
                container.Size = currentContainer.Size;
            }
            // Animation needs all of these: the setting on, the container allowing it, a previous
            // container, a short enough distance, and no animation already running. Otherwise any
            // running animation stops and the container snaps.
            if (AnimateTransition && container.Animate && currentContainer
                                  && Vector2.Distance(targetPosition, container.Position) < MaxAnimatedDistance
                                  && !container.IsAnimating) {
                container.SetPositionAnimated(targetPosition, AnimationDuration);
                container.SetSizeAnimated(targetSize, AnimationDuration);
            }
            else
            {
                container.StopAllAnimations();
                container.Position = targetPosition;
                container.Size = targetSize;
            }
            container.NeedsLayoutChildren = true;
            container.LayoutChildrenIfNeeded();
            // The Z offset is applied only when it is non-zero; otherwise the container's own Z is
            // kept.
            if (PositionZ != 0f)
            {
                Vector3 pos = container.transform.localPosition;
                
                pos.z = PositionZ;
                container.transform.localPosition = pos;
            }
        }

        /// <summary>
        /// Returns the ancestor, or the item itself, that is a direct child of a UIScreen. It gives
        /// up with null after nine parent steps or when it runs out of parents.
        /// </summary>
        private static Transform GetItemRoot(Transform item)
        {
            Transform root = item;
            int itemMaxDepth = 10;

            while (!root?.parent?.GetComponent<UIScreen>())
            {
                if (--itemMaxDepth <= 0 || !root)
                {
                    Log.Warn("navigation: no root item found");
                    return null;
                }
                root = root.parent;
            }

            return root;
        }

        /// <summary>
        /// The container is enabled and disabled together with this component.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            if (Selected)
            {
                UINavigationContainer container = GetContainer(Selected);
                if (container)
                {
                    container.enabled = true;
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (Selected)
            {
                UINavigationContainer container = GetContainer(Selected);
                if (container)
                {
                    container.enabled = false;
                }
            }
        }

        /// <summary>
        /// The most recent entry is last.
        /// </summary>
        private readonly List<Node> history = new List<Node>();

        private void HistoryPush(Node node)
        {
            history.Remove(node);
            history.Add(node);
        }

        /// <summary>
        /// Invalid entries are removed from the end for good: null, destroyed, inactive, or no
        /// longer in Map, for example after Clear. If every entry is removed, Default is returned.
        /// </summary>
        private Node HistoryLast()
        {
            while (history.Any())
            {
                Node node = history.Last();
                if (node != null && !node.IsDestroyed() && node.Rect.gameObject.activeInHierarchy && Map.Contains(node.Rect))
                {
                    return node;
                }
                history.RemoveAt(history.Count - 1);
            }

            return Default;
        }

        /// <summary>
        /// The true argument includes inactive ancestors in the search.
        /// </summary>
        private UIScreen GetScreen()
        {
            return gameObject.GetComponentInParent<UIScreen>(true);
        }
    }
}
