/*
 * Feeds a sectioned list view: section and row counts, items and their heights addressed by
 * section and row, and per-section headers with their heights.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI.ListView
{
    public interface IListViewDataSource
    {
        int GetSectionCount(UIListView listView);
        int GetRowCount(UIListView listView, int section);
        UIListViewItem GetItem(UIListView listView, int section, int row);
        void UpdateItem(UIListView listView, int section, int row);
        float GetItemHeight(UIListView listView, int section, int row);
        /// <summary>
        /// The out flag tells the caller whether the returned header is marked for automatic
        /// destruction.
        /// </summary>
        UIRect GetHeader(UIListView listView, int section, out bool autoDestroy);
        float GetHeaderHeight(UIListView listView, int section);
    }
}
