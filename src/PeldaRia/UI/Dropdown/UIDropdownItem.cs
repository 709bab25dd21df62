using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.Dropdown
{
    /// <summary>
    /// One choice of a dropdown's list: a label over a Toggle that shows whether it is the chosen
    /// one. A click chooses it.
    /// </summary>
    public class UIDropdownItem : UIView, IPointerClickHandler, ISubmitHandler
    {
        public UILabel Label { get; private set; }

        public Toggle ToggleComponent { get; private set; }

        public string Text
        {
            get => Label.Text;
            set => Label.Text = value;
        }

        /// <summary>
        /// Run by a click or submit on the item.
        /// </summary>
        public Action Chosen { get; set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            Chosen?.Invoke();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Chosen?.Invoke();
        }

        protected override void Initialize()
        {
            base.Initialize();
            ToggleComponent = GetComponent<Toggle>() ?? gameObject.AddComponent<Toggle>();
            ToggleComponent.targetGraphic = ImageComponent;
            Label = Create<UILabel>(transform, "Label");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Label.Size = Size;
            Label.Position = Vector2.zero;
        }
    }
}
