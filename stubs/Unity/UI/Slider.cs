// Stand-in for UnityEngine.UI.Slider and Scrollbar (Unity UI): value controls whose onValueChanged fires when a drag or a set changes the value.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A value between minValue and maxValue; a pointer press or drag sets it from the pointer's
    /// place along the slider's rect.
    /// </summary>
    public class Slider : Selectable, IDragHandler
    {
        /// <summary>Which end holds the minimum.</summary>
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        /// <summary>The event of a change, with the new value.</summary>
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float sliderValue;
        private float min;
        private float max = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public Direction direction { get; set; } = Direction.LeftToRight;

        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(sliderValue);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(sliderValue);
            }
        }

        public virtual float value
        {
            get => sliderValue;
            set => Set(value);
        }

        /// <summary>The value mapped to 0..1.</summary>
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }

            base.OnPointerDown(eventData);
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }

            UpdateDrag(eventData);
        }

        private void UpdateDrag(PointerEventData eventData)
        {
            var rt = rectTransform;
            if (rt == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out var local))
            {
                return;
            }

            var r = rt.rect;
            var horizontal = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
            var reversed = direction == Direction.RightToLeft || direction == Direction.TopToBottom;
            var t = horizontal
                ? (r.width > 0 ? (local.x - r.xMin) / r.width : 0)
                : (r.height > 0 ? (local.y - r.yMin) / r.height : 0);
            t = Mathf.Clamp01(t);
            normalizedValue = reversed ? 1 - t : t;
        }

        private RectTransform rectTransform => transform as RectTransform;

        private void Set(float input)
        {
            var newValue = Mathf.Clamp(input, minValue, maxValue);
            if (sliderValue == newValue)
            {
                return;
            }

            sliderValue = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    /// <summary>A scroll position between 0 and 1, with a handle whose size is the visible part.</summary>
    public class Scrollbar : Selectable
    {
        /// <summary>Which end holds 0.</summary>
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        /// <summary>The event of a change, with the new value.</summary>
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float scrollValue;
        private float handleSize = 0.2f;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public Direction direction { get; set; } = Direction.LeftToRight;

        public float value
        {
            get => scrollValue;
            set => Set(value);
        }

        public float size
        {
            get => handleSize;
            set => handleSize = Mathf.Clamp01(value);
        }

        private void Set(float input)
        {
            var newValue = Mathf.Clamp01(input);

            if (scrollValue == newValue)
            {
                return;
            }

            scrollValue = newValue;
            onValueChanged.Invoke(newValue);
        }
    }
}
