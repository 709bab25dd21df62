using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// Vertical list over a data source. ReloadData asks the source for its sections, row heights
    /// and section headers and stacks them down the content, headers first; only the rows that
    /// meet the viewport get items, which the source makes or takes back from the list's pool
    /// (GetRecycledItem). Rows that scroll out give their items back to the pool. A click on an
    /// item selects its row and raises OnItemSelected.
    /// </summary>
    public class UIListView : UIScrollView, IListView
    {
        private readonly List<Row> rows = new List<Row>();
        private readonly Dictionary<ListViewPath, UIListViewItem> visibleItems = new Dictionary<ListViewPath, UIListViewItem>();
        private readonly ListViewItemPool itemPool = new ListViewItemPool();
        private readonly List<UIRect> autoDestroyHeaders = new List<UIRect>();
        private readonly List<UIRect> headers = new List<UIRect>();
        private readonly List<ListViewPath> selectedPaths = new List<ListViewPath>();

        public IListViewDataSource DataSource { get; set; }

        public ListViewItemSelectedEvent OnItemSelected { get; } = new ListViewItemSelectedEvent();

        /// <summary>
        /// Raised when items come into or go out of sight.
        /// </summary>
        public UnityEvent OnVisibleItemsChanged { get; } = new UnityEvent();

        public bool AllowsSelection { get; set; } = true;

        public bool AllowsMultipleSelection { get; set; }

        public IReadOnlyList<ListViewPath> SelectedPaths => selectedPaths;

        /// <summary>
        /// Items of the rows in sight, top first.
        /// </summary>
        public UIListViewItem[] VisibleItems => visibleItems.OrderBy(pair => pair.Key.section).ThenBy(pair => pair.Key.row).Select(pair => pair.Value).ToArray();

        /// <summary>
        /// Takes an item given back under recycleId out of the pool, or null when there is none.
        /// </summary>
        public UIListViewItem GetRecycledItem(string recycleId)
        {
            return itemPool.Take(recycleId);
        }

        /// <summary>
        /// Asks the data source for everything again and rebuilds the rows in sight.
        /// </summary>
        public void ReloadData()
        {
            foreach (var item in visibleItems.Values.ToArray())
            {
                Recycle(item);
            }

            visibleItems.Clear();
            foreach (var header in autoDestroyHeaders)
            {
                if (header != null)
                {
                    Destroy(header.gameObject);
                }
            }

            autoDestroyHeaders.Clear();
            headers.Clear();
            rows.Clear();

            var top = 0f;
            var width = Viewport.Width;
            var sections = DataSource == null ? 0 : DataSource.GetSectionCount(this);
            for (var section = 0; section < sections; section++)
            {
                var headerHeight = DataSource.GetHeaderHeight(this, section);
                if (headerHeight > 0)
                {
                    var header = DataSource.GetHeader(this, section, out var autoDestroy);
                    if (header != null)
                    {
                        header.Parent = Content.transform;
                        header.Active = true;
                        header.Size = new Vector2(width, headerHeight);
                        header.Position = new Vector2(0, top);
                        headers.Add(header);
                        if (autoDestroy)
                        {
                            autoDestroyHeaders.Add(header);
                        }
                    }

                    top += headerHeight;
                }

                var rowCount = DataSource.GetRowCount(this, section);
                for (var row = 0; row < rowCount; row++)
                {
                    var height = DataSource.GetItemHeight(this, section, row);
                    rows.Add(new Row(new ListViewPath(section, row), top, height));
                    top += height;
                }
            }

            Content.Size = new Vector2(width, top);
            ContentOffset = ContentOffset;
            UpdateItemsInSight(true);
        }

        public UIListViewItem GetVisibleItem(ListViewPath path)
        {
            return visibleItems.TryGetValue(path, out var item) ? item : null;
        }

        /// <summary>
        /// Path of a visible item, or ListViewPath.MinValue when the item is not in sight.
        /// </summary>
        public ListViewPath GetPath(UIListViewItem item)
        {
            foreach (var pair in visibleItems)
            {
                if (pair.Value == item)
                {
                    return pair.Key;
                }
            }

            return ListViewPath.MinValue;
        }

        /// <summary>
        /// Lets the data source refresh every item in sight.
        /// </summary>
        public void UpdateVisibleItems()
        {
            if (DataSource == null)
            {
                return;
            }

            foreach (var path in visibleItems.Keys.ToArray())
            {
                DataSource.UpdateItem(this, path.section, path.row);
            }
        }

        public bool IsItemSelected(ListViewPath path)
        {
            return selectedPaths.Contains(path);
        }

        /// <summary>
        /// Selects a row without raising OnItemSelected; other rows are deselected unless
        /// AllowsMultipleSelection is set.
        /// </summary>
        public void SelectItem(ListViewPath path)
        {
            var changed = new List<ListViewPath>();
            if (!AllowsMultipleSelection)
            {
                changed.AddRange(selectedPaths.Where(p => p != path));
                selectedPaths.RemoveAll(p => p != path);
            }

            if (!selectedPaths.Contains(path))
            {
                selectedPaths.Add(path);
                changed.Add(path);
            }

            UpdateItems(changed);
        }

        public void DeselectItem(ListViewPath path)
        {
            if (selectedPaths.Remove(path))
            {
                UpdateItems(new List<ListViewPath> { path });
            }
        }

        public void DeselectAllItems()
        {
            var changed = selectedPaths.ToList();
            selectedPaths.Clear();
            UpdateItems(changed);
        }

        /// <summary>
        /// Scrolls so that the row sits at position of the free height of the viewport: 0 at
        /// the top, 0.5 in the middle, 1 at the bottom.
        /// </summary>
        public void ScrollToPath(ListViewPath path, float position = 0, bool animated = true)
        {
            var index = rows.FindIndex(r => r.Path == path);
            if (index < 0)
            {
                return;
            }

            var row = rows[index];
            ContentOffset = new Vector2(ContentOffset.x, row.Top - position * (Viewport.Height - row.Height));
        }

        public void ScrollToBottom(bool animated)
        {
            ContentOffset = new Vector2(ContentOffset.x, MaxContentOffset.y);
        }

        /// <summary>
        /// A click on an item: its row is selected (or deselected again with multiple selection)
        /// and OnItemSelected is raised.
        /// </summary>
        internal void ItemClicked(UIListViewItem item)
        {
            if (!AllowsSelection)
            {
                return;
            }

            var path = GetPath(item);
            if (path == ListViewPath.MinValue)
            {
                return;
            }

            if (AllowsMultipleSelection && selectedPaths.Contains(path))
            {
                selectedPaths.Remove(path);
                UpdateItems(new List<ListViewPath> { path });
                return;
            }

            SelectItem(path);
            OnItemSelected.Invoke(path.section, path.row);
        }

        protected override void OnContentOffsetChanged()
        {
            base.OnContentOffsetChanged();
            UpdateItemsInSight(false);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var width = Viewport.Width;
            if (Content.Width != width)
            {
                Content.Width = width;
            }

            foreach (var item in visibleItems.Values)
            {
                item.Width = width;
            }

            foreach (var header in headers)
            {
                header.Width = width;
            }

            UpdateItemsInSight(false);
        }

        private void UpdateItems(List<ListViewPath> paths)
        {
            if (DataSource == null)
            {
                return;
            }

            foreach (var path in paths)
            {
                if (visibleItems.ContainsKey(path))
                {
                    DataSource.UpdateItem(this, path.section, path.row);
                }
            }
        }

        /// <summary>
        /// Gives back the items of rows out of sight and gets items for rows that came into
        /// sight.
        /// </summary>
        private void UpdateItemsInSight(bool forceChanged)
        {
            if (DataSource == null || Content == null)
            {
                return;
            }

            var changed = forceChanged;
            var viewTop = ContentOffset.y;
            var viewBottom = viewTop + Viewport.Height;
            var inSight = new HashSet<ListViewPath>();
            foreach (var row in rows)
            {
                if (row.Top < viewBottom && row.Top + row.Height > viewTop)
                {
                    inSight.Add(row.Path);
                }
            }

            foreach (var pair in visibleItems.ToArray())
            {
                if (!inSight.Contains(pair.Key))
                {
                    visibleItems.Remove(pair.Key);
                    Recycle(pair.Value);
                    changed = true;
                }
            }

            var width = Viewport.Width;
            foreach (var row in rows)
            {
                if (!inSight.Contains(row.Path) || visibleItems.ContainsKey(row.Path))
                {
                    continue;
                }

                var item = DataSource.GetItem(this, row.Path.section, row.Path.row);
                if (item == null)
                {
                    continue;
                }

                item.Parent = Content.transform;
                item.Active = true;
                item.Size = new Vector2(width, row.Height);
                item.Position = new Vector2(0, row.Top);
                visibleItems[row.Path] = item;
                changed = true;
            }

            if (changed)
            {
                OnVisibleItemsChanged.Invoke();
            }
        }

        private void Recycle(UIListViewItem item)
        {
            itemPool.Give(item);
        }

        /// <summary>
        /// A row's path, top edge in the content and height.
        /// </summary>
        private struct Row
        {
            public Row(ListViewPath path, float top, float height)
            {
                Path = path;
                Top = top;
                Height = height;
            }

            public ListViewPath Path { get; }

            public float Top { get; }

            public float Height { get; }
        }
    }
}
