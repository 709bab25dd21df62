/*
 * Creates scroll views and styles both of their scrollbars through ScrollbarFactory.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;

namespace Sydenor.UI.Factories
{
    public static class ScrollViewFactory
    {
        public const float ScrollbarThickness = 6;

        public static UIScrollView Create(UnityEngine.Transform parent)
        {
            var scrollview = UIRect.Create<UIScrollView>(parent);
            // Thickness comes before styling because ScrollbarFactory.SetStyle derives each bar's
            // corner radius from its Thickness.
            scrollview.SetScrollbarThickness(ScrollbarThickness);
            SetStyle(scrollview);
            return scrollview;
        }

        public static void SetStyle(UIScrollView scrollView)
        {
            // A null view is ignored instead of throwing.
            if (scrollView == null)
                return;

            ScrollbarFactory.SetStyle(scrollView.HorizontalScrollBar);
            ScrollbarFactory.SetStyle(scrollView.VerticalScrollBar);
        }
    }
}
