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
        private bool whole;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public Direction direction { get; set; } = Direction.LeftToRight;

        public RectTransform fillRect { get; set; }

        public RectTransform handleRect { get; set; }

        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(sliderValue, true);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(sliderValue, true);
            }
        }

        public bool wholeNumbers
        {
            get => whole;
            set
            {
                whole = value;
                Set(sliderValue, true);
            }
        }

        public virtual float value
        {
            get => sliderValue;
            set => Set(value, true);
        }

        /// <summary>The value mapped to 0..1.</summary>
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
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
            if (rt == null)
            {
                return;
            }

            var local = RectTransformUtility.ScreenPointToLocalPoint(rt, eventData.position);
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

        private void Set(float input, bool sendCallback)
        {
            var newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }

            if (sliderValue == newValue)
            {
                return;
            }

            sliderValue = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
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

        public RectTransform handleRect { get; set; }

        public int numberOfSteps { get; set; }

        public float value
        {
            get => scrollValue;
            set => Set(value, true);
        }

        public float size
        {
            get => handleSize;
            set => handleSize = Mathf.Clamp01(value);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            var newValue = Mathf.Clamp01(input);
            if (numberOfSteps > 1)
            {
                newValue = Mathf.Round(newValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            }

            if (scrollValue == newValue)
            {
                return;
            }

            scrollValue = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }
    }
}
