/*
 * Holds one grid row's cells in order and lays them out horizontally. Add reparents a cell and
 * gives it the reference size. Remove only drops the cell from the list, so the caller destroys
 * it. LayoutChildren derives the column count, cell width and gap from the row's own Width, then
 * places the cells left to right from the 160 inset, centered vertically at a fixed height of 376.
 * The list view also calls the static GetItemCount to decide how many cells each row holds.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public abstract class AchievementsListViewItemBase<T> : UIListViewItem where T : UIRect
    {
        public const int ReferenceItemWidth = 240;
        public const int ReferenceItemHeight = 376;

        private const int ReferenceSpace = 32;
        private const int SideInset = 160;

        private const int MinItemWidth = 200;
        private const int MaxItemWidth = 280;

        private readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public void Add(T item)
        {
            item.Parent = transform;
            item.Size = new Vector2(ReferenceItemWidth, ReferenceItemHeight);
            items.Add(item);
        }

        public void Remove(T item)
        {
            items.Remove(item);
        }

        /// <summary>
        /// Returns null for an index at or beyond Count.
        /// </summary>
        public T Get(int index) => index < Count ? items[index] : null;

        /// <summary>
        /// Returns null when the row has no cells.
        /// </summary>
        public T GetLast() => items.LastOrDefault();

        public static int GetItemCount(float width)
        {
            // Columns of at least 200 plus 32 gap, rounded down, minimum 1. Width 1920:
            // (1920-320+32)/232 = 7.03, giving 7 columns.
            return Mathf.Max(Mathf.FloorToInt((width - 2 * SideInset + ReferenceSpace) / (MinItemWidth + ReferenceSpace)), 1);
        }

        private static float GetItemWidth(float width, int itemCount)
        {
            // Shares the inner width after gaps, clamped to 200..280; with 7 columns at 1920 the
            // raw width is about 201.
            return Mathf.Clamp((width - 2 * SideInset - (itemCount - 1) * ReferenceSpace) / itemCount, MinItemWidth, MaxItemWidth);
        }

        private static float GetItemSpace(float width, int columnCount, float itemWidth)
        {
            // Gap absorbs the remainder so the last cell ends at the right inset; it can differ
            // from 32 once widths hit the clamp.
            return columnCount <= 1 ? ReferenceSpace : (width - 2 * SideInset - columnCount * itemWidth) / (columnCount - 1);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var itemCount = GetItemCount(Width);
            var itemWidth = GetItemWidth(Width, itemCount);
            var itemSpace = GetItemSpace(Width, itemCount, itemWidth);

            var left = (float)SideInset;
            var centerY = Height / 2f;

            // Hidden cells are still placed, which keeps the visible cells aligned with the rows
            // above them.
            foreach (var item in items)
            {
                item.Width = itemWidth;
                item.Height = ReferenceItemHeight;
                item.Left = left;
                item.CenterY = centerY;

                // Example at width 1920 with 7 columns: each cell is 1408 / 7 ≈ 201.14 wide and
                // the gap is (1600 − 1408) / 6 = 32, so the cells start at 160, about 393, and so
                // on.
                left = item.Right + itemSpace;
            }
        }
    }
}
