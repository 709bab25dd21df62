// Stand-in for UnityEngine.UI.Button and Toggle (Unity UI): controls whose events fire when a click or submit reaches them.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Calls onClick when clicked with the left button or submitted, while active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>The event of a click.</summary>
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            onClick.Invoke();
        }
    }

    /// <summary>An on/off control; a click or submit flips isOn, and each change calls onValueChanged.</summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>The event of a change, with the new value.</summary>
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>The graphic shown while on.</summary>
        public Graphic graphic { get; set; }

        public bool isOn
        {
            get => on;
            set => Set(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            isOn = !isOn;
        }

        private void Set(bool value)
        {
            if (on == value)
            {
                return;
            }

            on = value;
            onValueChanged.Invoke(on);
        }
    }
}
