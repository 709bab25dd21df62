using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// One segment of a toggle bar: a Background, and a Foreground shown while the segment is the
    /// selected one. A click selects it.
    /// </summary>
    public class UIToggleBarItem : UIView, IPointerClickHandler, ISubmitHandler
    {
        public UIView Background { get; private set; }

        public UIView Foreground { get; private set; }

        public Toggle ToggleComponent { get; private set; }

        /// <summary>
        /// Raised by a click or submit on the segment, before the bar selects it.
        /// </summary>
        public UnityEvent<UIToggleBarItem> OnItemClicked { get; } = new UnityEvent<UIToggleBarItem>();

        /// <summary>
        /// Whether this is the bar's selected segment; setting it on chooses the segment as a click
        /// does.
        /// </summary>
        public bool IsOn
        {
            get => IsSelected;
            set
            {
                if (value)
                {
                    Chosen?.Invoke();
                }
            }
        }

        internal Action Chosen { get; set; }

        internal bool IsSelected
        {
            get => Foreground.Active;
            set
            {
                Foreground.Active = value;
                ToggleComponent.isOn = value;
            }
        }

        /// <summary>
        /// Width the segment needs for its content.
        /// </summary>
        public virtual float PreferredWidth => Width;

        public void OnPointerClick(PointerEventData eventData)
        {
            OnItemClicked.Invoke(this);
            Chosen?.Invoke();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            OnItemClicked.Invoke(this);
            Chosen?.Invoke();
        }

        protected override void Initialize()
        {
            base.Initialize();
            ToggleComponent = GetComponent<Toggle>() ?? gameObject.AddComponent<Toggle>();
            Background = Create<UIView>(transform, "Background");
            Foreground = Create<UIView>(transform, "Foreground");
            Foreground.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Background.Size = Size;
            Background.Position = Vector2.zero;
            Foreground.Size = Size;
            Foreground.Position = Vector2.zero;
        }
    }

    /// <summary>
    /// A toggle bar segment with a label, and an icon before it when one is set.
    /// </summary>
    public class UIToggleBarTextItem : UIToggleBarItem
    {
        private const float IconSpace = 8;

        public UILabel Label { get; private set; }

        public UIImage Icon { get; private set; }

        public override float PreferredWidth
        {
            get
            {
                Label.TrimSize();
                return ContentWidth;
            }
        }

        /// <summary>
        /// Width of the icon (when shown), the gap and the label together.
        /// </summary>
        private float ContentWidth => Icon.Active ? Icon.Width + IconSpace + Label.Width : Label.Width;

        protected override void Initialize()
        {
            base.Initialize();
            Icon = Create<UIImage>(transform, "Icon");
            Icon.Active = false;
            Label = Create<UILabel>(transform, "Label");
            Label.Alignment = TextAnchor.MiddleCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Label.SetAsLastSibling();
            Icon.SetAsLastSibling();
            var left = (Width - ContentWidth) / 2;
            if (Icon.Active)
            {
                Icon.Left = left;
                Icon.CenterY = Height / 2;
                left = Icon.Right + IconSpace;
            }

            Label.Left = left;
            Label.CenterY = Height / 2;
        }
    }
}
