using UnityEngine;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// Creates lists with the standard look: thin scrollbars with round ends, a faint track and a
    /// lighter handle.
    /// </summary>
    public static class ListViewFactory
    {
        public const float ScrollbarThickness = 6;

        public static UIListView Create(Transform parent)
        {
            var listView = UIRect.Create<UIListView>(parent);
            SetStyle(listView);
            return listView;
        }

        public static void SetStyle(UIScrollView scrollView)
        {
            scrollView.SetScrollbarThickness(ScrollbarThickness);
            foreach (var scrollbar in new[] { scrollView.VerticalScrollBar, scrollView.HorizontalScrollBar })
            {
                scrollbar.BackgroundColor = new Color(1, 1, 1, 0.05f);
                scrollbar.SetCornerRadius(ScrollbarThickness / 2);
                scrollbar.Handle.BackgroundColor = new Color(1, 1, 1, 0.2f);
                scrollbar.Handle.SetCornerRadius(ScrollbarThickness / 2);
            }
        }
    }

    /// <summary>
    /// Creates horizontal lists with the standard look.
    /// </summary>
    public static class HorizontalListViewFactory
    {
        public static UIHorizontalListView Create(Transform parent)
        {
            var listView = UIRect.Create<UIHorizontalListView>(parent);
            ListViewFactory.SetStyle(listView);
            return listView;
        }
    }
}
