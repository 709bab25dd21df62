using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.PageView
{
    /// <summary>
    /// Pages side by side (or stacked with Horizontal off), VisiblePageCount of them filling the
    /// view at once. ShowPage scrolls so the page is the first one shown; CurrentPage follows and
    /// OnCurrentPageChanged reports a change.
    /// </summary>
    public class UIPageView : UIScrollView
    {
        private readonly List<UIRect> pages = new List<UIRect>();
        private int currentPage;
        private int visiblePageCount = 1;
        private Insets pageInsets;

        public UnityEvent<int> OnCurrentPageChanged { get; } = new UnityEvent<int>();

        /// <summary>
        /// Raised with the page index once a page change has come to rest.
        /// </summary>
        public UnityEvent<int> OnStillPageChanged { get; } = new UnityEvent<int>();

        public int PageCount => pages.Count;

        public int CurrentPage => currentPage;

        public int VisiblePageCount
        {
            get => visiblePageCount;
            set
            {
                visiblePageCount = Mathf.Max(1, value);
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Space kept inside each page's slot around the page.
        /// </summary>
        public Insets PageInsets
        {
            get => pageInsets;
            set
            {
                pageInsets = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// True while no page change is under way; page changes here are immediate.
        /// </summary>
        public bool IsStill => true;

        private Vector2 PageSize => Horizontal
            ? new Vector2(Viewport.Width / visiblePageCount, Viewport.Height)
            : new Vector2(Viewport.Width, Viewport.Height / visiblePageCount);

        public void AddPage(UIRect page)
        {
            InsertPage(pages.Count, page);
        }

        public void InsertPage(int index, UIRect page)
        {
            page.Parent = Content.transform;
            pages.Insert(index, page);
            if (index <= currentPage && pages.Count > 1)
            {
                currentPage++;
            }

            LayoutPages();
        }

        public void RemovePage(int index)
        {
            RemovePage(index, true);
        }

        private void RemovePage(int index, bool destroy)
        {
            var page = pages[index];
            pages.RemoveAt(index);
            if (page != null && destroy)
            {
                Destroy(page.gameObject);
            }

            var previousPage = currentPage;
            if (index < currentPage || currentPage >= pages.Count)
            {
                currentPage = Mathf.Max(0, currentPage - 1);
            }

            LayoutPages();
            if (previousPage != currentPage)
            {
                OnCurrentPageChanged.Invoke(currentPage);
            }
        }

        /// <summary>
        /// Takes every page out; destroy false leaves the page objects alive for reuse.
        /// </summary>
        public void RemoveAllPages(bool destroy = true)
        {
            while (pages.Count > 0)
            {
                RemovePage(pages.Count - 1, destroy);
            }
        }

        public UIRect GetPage(int index)
        {
            return index >= 0 && index < pages.Count ? pages[index] : null;
        }

        public List<UIRect> GetPages()
        {
            return new List<UIRect>(pages);
        }

        public UIRect GetCurrentPage()
        {
            return GetPage(currentPage);
        }

        /// <summary>
        /// Shows page index first; out-of-range indexes are clamped.
        /// </summary>
        public void ShowPage(int index)
        {
            if (pages.Count == 0)
            {
                return;
            }

            var clamped = Mathf.Clamp(index, 0, pages.Count - 1);
            var changed = clamped != currentPage;
            currentPage = clamped;
            ScrollToCurrentPage();
            if (changed)
            {
                OnCurrentPageChanged.Invoke(currentPage);
                OnStillPageChanged.Invoke(currentPage);
            }
        }

        public void ShowNextPage()
        {
            ShowNextPage(false);
        }

        /// <summary>
        /// roll wraps from the last page to the first.
        /// </summary>
        public void ShowNextPage(bool roll)
        {
            if (currentPage + 1 < pages.Count)
            {
                ShowPage(currentPage + 1);
            }
            else if (roll)
            {
                ShowPage(0);
            }
        }

        public void ShowPreviousPage()
        {
            ShowPreviousPage(false);
        }

        /// <summary>
        /// roll wraps from the first page to the last.
        /// </summary>
        public void ShowPreviousPage(bool roll)
        {
            if (currentPage > 0)
            {
                ShowPage(currentPage - 1);
            }
            else if (roll)
            {
                ShowPage(pages.Count - 1);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = true;
            Vertical = false;
            MaskChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            LayoutPages();
        }

        private void LayoutPages()
        {
            var size = PageSize;
            for (var i = 0; i < pages.Count; i++)
            {
                pages[i].Size = new Vector2(size.x - pageInsets.leftRight, size.y - pageInsets.topBottom);
                pages[i].Position = (Horizontal ? new Vector2(size.x * i, 0) : new Vector2(0, size.y * i))
                    + new Vector2(pageInsets.left, pageInsets.top);
            }

            Content.Size = Horizontal ? new Vector2(size.x * pages.Count, size.y) : new Vector2(size.x, size.y * pages.Count);
            ScrollToCurrentPage();
        }

        private void ScrollToCurrentPage()
        {
            var size = PageSize;
            ContentOffset = Horizontal ? new Vector2(size.x * currentPage, 0) : new Vector2(0, size.y * currentPage);
        }
    }
}
