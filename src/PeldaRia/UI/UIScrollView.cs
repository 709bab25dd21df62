using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A masked viewport over a larger Content rect, scrolled by moving the content. The offset
    /// (y down) is how far the content's top-left corner sits left of and above the viewport's,
    /// kept between zero and content size less viewport size. Scrollbars sit on the right and
    /// bottom edges and show the visible part.
    /// </summary>
    public class UIScrollView : UIView
    {
        private float scrollbarThickness = 6;
        private Vector2 contentOffset;

        public ScrollRect ScrollRectComponent { get; private set; }

        /// <summary>
        /// Scroll view that gets the drags this one cannot use (for nested scroll views).
        /// </summary>
        public ScrollRect ParentScrollRectComponent { get; set; }

        public UIView Viewport { get; private set; }

        public UIRect Content { get; private set; }

        public UIScrollbar VerticalScrollBar { get; private set; }

        public UIScrollbar HorizontalScrollBar { get; private set; }

        /// <summary>
        /// Raised by the scroll rect in its LateUpdate when the content has moved, so not while the
        /// view is inactive.
        /// </summary>
        public ScrollRect.ScrollRectEvent OnValueChanged => ScrollRectComponent.onValueChanged;

        public bool Vertical
        {
            get => ScrollRectComponent.vertical;
            set
            {
                ScrollRectComponent.vertical = value;
                NeedsLayoutChildren = true;
            }
        }

        public bool Horizontal
        {
            get => ScrollRectComponent.horizontal;
            set
            {
                ScrollRectComponent.horizontal = value;
                NeedsLayoutChildren = true;
            }
        }

        public Vector2 ContentOffset
        {
            get => contentOffset;
            set
            {
                var max = MaxContentOffset;
                var clamped = new Vector2(Mathf.Clamp(value.x, 0, max.x), Mathf.Clamp(value.y, 0, max.y));
                var changed = clamped != contentOffset;
                contentOffset = clamped;
                ApplyContentOffset();
                if (changed)
                {
                    OnContentOffsetChanged();
                }
            }
        }

        public float ContentOffsetX
        {
            get => ContentOffset.x;
            set => ContentOffset = new Vector2(value, ContentOffset.y);
        }

        public float ContentOffsetY
        {
            get => ContentOffset.y;
            set => ContentOffset = new Vector2(ContentOffset.x, value);
        }

        /// <summary>
        /// Largest offset on each axis: content size less viewport size, never below zero.
        /// </summary>
        public Vector2 MaxContentOffset => Vector2.Max(Vector2.zero, Content.Size - Viewport.Size);

        public void SetScrollbarThickness(float thickness)
        {
            scrollbarThickness = thickness;
            VerticalScrollBar.Thickness = thickness;
            HorizontalScrollBar.Thickness = thickness;
            NeedsLayoutChildren = true;
        }

        public void ScrollToTop(bool animated)
        {
            ContentOffset = new Vector2(ContentOffset.x, 0);
        }

        /// <summary>
        /// Scrolls the least distance that brings rect (in content space, y down) into the
        /// viewport.
        /// </summary>
        public void ScrollTo(Rect rect, bool animated)
        {
            var offset = ContentOffset;
            var viewport = Viewport.Size;
            if (rect.xMin < offset.x)
            {
                offset.x = rect.xMin;
            }
            else if (rect.xMax > offset.x + viewport.x)
            {
                offset.x = rect.xMax - viewport.x;
            }

            if (rect.yMin < offset.y)
            {
                offset.y = rect.yMin;
            }
            else if (rect.yMax > offset.y + viewport.y)
            {
                offset.y = rect.yMax - viewport.y;
            }

            ContentOffset = offset;
        }

        protected override void Initialize()
        {
            base.Initialize();

            ScrollRectComponent = GetComponent<ScrollRect>() ?? gameObject.AddComponent<ScrollRect>();

            Viewport = Create<UIView>(transform, "Viewport");
            Viewport.Stretch();
            Viewport.MaskChildren = true;

            Content = Create<UIRect>(Viewport.transform, "Content");
            Content.Layout(0, 0, 0, 0);
            Content.Size = Vector2.zero;

            VerticalScrollBar = Create<UIScrollbar>(transform, "VerticalScrollBar");
            HorizontalScrollBar = Create<UIScrollbar>(transform, "HorizontalScrollBar");

            ScrollRectComponent.viewport = Viewport.RectTransform;
            ScrollRectComponent.content = Content.RectTransform;
            ScrollRectComponent.vertical = true;
            ScrollRectComponent.horizontal = false;
            SetScrollbarThickness(scrollbarThickness);
        }

        /// <summary>
        /// Runs after the offset changed.
        /// </summary>
        protected virtual void OnContentOffsetChanged()
        {
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Viewport.Stretch();

            // The scroll rect may have moved the content since the last layout, and a content size
            // change may have shrunk the largest offset.
            ContentOffset = -Content.Position;

            var max = MaxContentOffset;
            VerticalScrollBar.Active = Vertical && max.y > 0;
            VerticalScrollBar.Size = new Vector2(scrollbarThickness, Height);
            VerticalScrollBar.Position = new Vector2(Width - scrollbarThickness, 0);
            VerticalScrollBar.SetVisiblePart(Content.Height > 0 ? Viewport.Height / Content.Height : 1, max.y > 0 ? contentOffset.y / max.y : 0);

            HorizontalScrollBar.Active = Horizontal && max.x > 0;
            HorizontalScrollBar.Size = new Vector2(Width, scrollbarThickness);
            HorizontalScrollBar.Position = new Vector2(0, Height - scrollbarThickness);
            HorizontalScrollBar.SetVisiblePart(Content.Width > 0 ? Viewport.Width / Content.Width : 1, max.x > 0 ? contentOffset.x / max.x : 0);
        }

        private void ApplyContentOffset()
        {
            Content.Position = -contentOffset;
            var max = MaxContentOffset;
            ScrollRectComponent.normalizedPosition = new Vector2(
                max.x > 0 ? contentOffset.x / max.x : 0,
                max.y > 0 ? 1 - contentOffset.y / max.y : 1);
            NeedsLayoutChildren = true;
        }
    }
}
