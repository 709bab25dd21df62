// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): moves its content inside the viewport on scroll and drag events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Moves the content rect within the viewport when scroll or drag events reach it, keeping the
    /// content over the view. In its LateUpdate (so not while inactive) it calls onValueChanged with the
    /// normalized position when the content has moved since its last LateUpdate. The position is read from where the content lies in
    /// the viewport (content a child of the viewport).
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        /// <summary>The event of a move, with the new normalized position.</summary>
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public RectTransform content { get; set; }

        /// <summary>The visible area; the ScrollRect's own rect when not set.</summary>
        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        private Vector2 prevPosition;

        protected RectTransform viewRect => viewport != null ? viewport : transform as RectTransform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        /// <summary>0 with the content's left edge at the view's left edge, 1 with the right edges together.</summary>
        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        /// <summary>0 with the content's bottom edge at the view's bottom edge, 1 with the top edges together.</summary>
        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null)
            {
                return;
            }

            var delta = data.scrollDelta;
            // Scrolling up moves the content down.
            delta.y *= -1;
            if (vertical && !horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                delta.y = delta.x;
            }

            if (horizontal && !vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
            {
                delta.x = delta.y;
            }

            MoveContent(delta);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }

            MoveContent(eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        protected virtual void LateUpdate()
        {
            if (content == null || content.anchoredPosition == prevPosition)
            {
                return;
            }

            prevPosition = content.anchoredPosition;
            onValueChanged.Invoke(normalizedPosition);
        }

        private void MoveContent(Vector2 delta)
        {
            if (!horizontal)
            {
                delta.x = 0;
            }

            if (!vertical)
            {
                delta.y = 0;
            }

            content.anchoredPosition += delta;
            content.anchoredPosition += ClampOffset();
        }

        /// <summary>The move that brings the content back to cover the view, per axis.</summary>
        private Vector2 ClampOffset()
        {
            var view = viewRect.rect;
            var c = ContentBounds();
            var offset = Vector2.zero;
            for (var axis = 0; axis < 2; axis++)
            {
                var viewMin = axis == 0 ? view.xMin : view.yMin;
                var viewMax = axis == 0 ? view.xMax : view.yMax;
                var contentMin = axis == 0 ? c.xMin : c.yMin;
                var contentMax = axis == 0 ? c.xMax : c.yMax;
                float move = 0;
                if (contentMax - contentMin <= viewMax - viewMin)
                {
                    // Content smaller than the view keeps its start edge at the view's: left, or top.
                    move = axis == 0 ? viewMin - contentMin : viewMax - contentMax;
                }
                else if (contentMin > viewMin)
                {
                    move = viewMin - contentMin;
                }
                else if (contentMax < viewMax)
                {
                    move = viewMax - contentMax;
                }

                offset[axis] = move;
            }

            return offset;
        }

        /// <summary>The content's rect in the view's local space.</summary>
        private Rect ContentBounds()
        {
            var r = content.rect;
            var p = content.localPosition;
            return new Rect(p.x + r.x, p.y + r.y, r.width, r.height);
        }

        private float GetNormalizedPosition(int axis)
        {
            if (content == null)
            {
                return 0;
            }

            var view = viewRect.rect;
            var c = ContentBounds();
            var viewMin = axis == 0 ? view.xMin : view.yMin;
            var viewSize = axis == 0 ? view.width : view.height;
            var contentMin = axis == 0 ? c.xMin : c.yMin;
            var contentSize = axis == 0 ? c.width : c.height;
            if (contentSize <= viewSize)
            {
                return viewMin > contentMin ? 1 : 0;
            }

            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (content == null)
            {
                return;
            }

            var view = viewRect.rect;
            var c = ContentBounds();
            var viewMin = axis == 0 ? view.xMin : view.yMin;
            var hidden = (axis == 0 ? c.width - view.width : c.height - view.height);
            var contentMin = axis == 0 ? c.xMin : c.yMin;
            var newContentMin = viewMin - value * hidden;
            var delta = newContentMin - contentMin;
            if (Mathf.Abs(delta) <= 0.01f)
            {
                return;
            }

            var position = content.anchoredPosition;
            position[axis] += delta;
            content.anchoredPosition = position;
        }
    }
}
