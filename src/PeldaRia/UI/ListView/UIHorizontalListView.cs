/*
 * Lays items out left to right from a data source and keeps alive only those that overlap the
 * viewport. ReloadData pools every item, asks the source for the count and each width, and records
 * each item's left edge and width in two parallel lists. UpdateItemsInSight runs after a reload,
 * on scrolling and on layout. It compares those edges with the visible span, gives items that left
 * it to the pool, and asks the source for items that entered. visibleItems records which items are
 * placed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// Horizontal list over a data source: items side by side, each as wide as the source says
    /// and as tall as the view. Only the items that meet the viewport exist; the others go back to
    /// the pool (GetRecycledItem) or are destroyed, as with UIListView.
    /// </summary>
    public class UIHorizontalListView : UIScrollView, IListView
    {
        private readonly List<float> lefts = new List<float>();
        private readonly List<float> widths = new List<float>();
        /// <summary>
        /// Maps an index to its placed item. The indexes refer to positions in lefts and widths.
        /// </summary>
        private readonly Dictionary<int, UIListViewItem> visibleItems = new Dictionary<int, UIListViewItem>();
        private readonly ListViewItemPool itemPool = new ListViewItemPool();

        public IHorizontalListViewDataSource DataSource { get; set; }

        /// <summary>
        /// Raised when items come into or go out of sight.
        /// </summary>
        public UnityEvent OnVisibleItemsChanged { get; } = new UnityEvent();

        /// <summary>
        /// Items in sight, left first.
        /// </summary>
        public UIListViewItem[] VisibleItems => visibleItems.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToArray();

        public UIListViewItem GetRecycledItem(string recycleId)
        {
            return itemPool.Take(recycleId);
        }

        /// <summary>
        /// The item at index when it is in sight, else null.
        /// </summary>
        public UIListViewItem GetItem(int index)
        {
            return visibleItems.TryGetValue(index, out var item) ? item : null;
        }

        public void ReloadData()
        {
            foreach (var item in visibleItems.Values.ToArray())
            {
                // Every item goes to the pool before the new layout is built, so GetRecycledItem
                // can hand them back when the source is asked below.
                Recycle(item);
            }

            visibleItems.Clear();
            lefts.Clear();
            widths.Clear();

            // Lefts are running sums of widths: widths 100, 50 and 80 give lefts 0, 100 and 150,
            // and a content width of 230.
            var left = 0f;
            var count = DataSource == null ? 0 : DataSource.GetItemCount(this);
            for (var index = 0; index < count; index++)
            {
                var width = DataSource.GetItemWidth(this, index);
                lefts.Add(left);
                widths.Add(width);
                left += width;
            }

            Content.Size = new Vector2(left, Viewport.Height);
            ContentOffset = ContentOffset;
            UpdateItemsInSight();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = true;
            Vertical = false;
        }

        protected override void OnContentOffsetChanged()
        {
            base.OnContentOffsetChanged();
            UpdateItemsInSight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Keeps the content as tall as the viewport, and writes the height only when it
            // differs.
            if (Content.Height != Viewport.Height)
            {
                Content.Height = Viewport.Height;
            }

            UpdateItemsInSight();
        }

        private void UpdateItemsInSight()
        {
            if (DataSource == null || Content == null)
            {
                return;
            }

            var changed = false;
            // The visible span runs from the scroll offset to the offset plus the viewport width.
            var viewLeft = ContentOffset.x;
            var viewRight = viewLeft + Viewport.Width;
            foreach (var pair in visibleItems.ToArray())
            {
                var index = pair.Key;
                // An item is removed when its index is past the stored layout or when it only
                // touches the span's edge. An item from 0 to 100 with the view starting at 100 is
                // out. ToArray allows removal while looping.
                if (index >= lefts.Count || lefts[index] >= viewRight || lefts[index] + widths[index] <= viewLeft)
                {
                    visibleItems.Remove(index);
                    Recycle(pair.Value);
                    changed = true;
                }
            }

            for (var index = 0; index < lefts.Count; index++)
            {
                // Uses the same overlap test as above and skips indexes that already have an item.
                if (lefts[index] >= viewRight || lefts[index] + widths[index] <= viewLeft || visibleItems.ContainsKey(index))
                {
                    continue;
                }

                var item = DataSource.GetItem(this, index);
                // A null from the source leaves the index empty, and it is asked for again on the
                // next update.
                if (item == null)
                {
                    continue;
                }

                // A pooled item may come from another index, so it is reparented, activated and
                // given this index's width, the viewport height and its left edge.
                item.Parent = Content.transform;
                item.Active = true;
                item.Size = new Vector2(widths[index], Viewport.Height);
                item.Position = new Vector2(lefts[index], 0);
                visibleItems[index] = item;
                changed = true;
            }

            // The event fires once per update, and only when something was added or removed.
            if (changed)
            {
                OnVisibleItemsChanged.Invoke();
            }
        }

        private void Recycle(UIListViewItem item)
        {
            itemPool.Give(item);
        }
    }
}
