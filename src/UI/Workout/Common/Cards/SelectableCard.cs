/*
 * Gives a UIView card hover, click and select behavior. On builds other than Android and iOS,
 * Awake creates a hidden Shadow child. When the pointer enters, the shadow moves into the card's
 * parent at the card's place and size, goes behind its siblings, and the card is widened and
 * shifted by HoverOffset. Leaving the card or its shadow, or clicking, undoes this through
 * DisableShadow. Selection raises OnSelected with the card.
 */
using System;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.Cards
{
    public class SelectableCard : UIBehaviourWithLog, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler
    {
        public class ButtonSelectedEvent : UnityEvent<SelectableCard> { }

        private const float BorderThickness = 1;
        private const float HoverOffset = 16;

        private readonly Color borderColor = Colors.Workouts.White16;
        private readonly Color mouseOverShadowColor = Colors.Workouts.Black;
        private readonly Color shadowBorderColor = Colors.Workouts.White24;

        private Shadow shadow;
        private UIView view;

        /// <summary>
        /// Moves the card by (-8, -16) while hovered.
        /// </summary>
        private readonly Vector2 shift = new Vector2(-0.5f * HoverOffset, -1 * HoverOffset);
        /// <summary>
        /// Remembered so DisableShadow undoes the shift only if the card was not moved elsewhere
        /// meanwhile.
        /// </summary>
        private Vector2 shiftedPosition;
        private BuildConfig buildConfig;


        public readonly ButtonSelectedEvent OnSelected = new ButtonSelectedEvent();

        public Button ButtonComponent
        {
            // A Button is added on first access when none exists.
            get => GetComponent<Button>() ?? gameObject.AddComponent<Button>();
        }

        public bool Interactable
        {
            get => ButtonComponent.interactable;
            set => ButtonComponent.interactable = value;
        }

        public Button.ButtonClickedEvent OnClick
        {
            get => ButtonComponent.onClick;
            set => ButtonComponent.onClick = value;
        }


        protected override void Awake()
        {
            base.Awake();
            buildConfig = BuildConfig.GetInstance();
            view = GetComponent<UIView>();
            if(view == null){
                log.Warn("SelectableCard is intended for use with descendants of UIView only.");
            }
            gameObject.AddComponent<MouseOverPointer>();

            if (buildConfig.IsAndroid || buildConfig.IsIOs)
                return;

            shadow = UIRect.Create<Shadow>(transform, "shadow");
            // Leaving the shadow counts as leaving the card; null skips the check for entering the
            // shadow.
            shadow.PointerExit = () => OnPointerExit(null);
            shadow.BackgroundColor = mouseOverShadowColor;
            shadow.SetCornerRadius(HoverOffset);
            // While inactive, the shadow stays parented under the card.
            shadow.Parent = view.transform;
            shadow.Active = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (buildConfig.IsAndroid || buildConfig.IsIOs)
                return;

            // The shadow.Active check keeps the shift and scale from being applied twice.
            if (view.IsDestroyed() || shadow == null || shadow.Active)
                return;

            //  Resize
            shadow.Parent	= view.Parent;
            shadow.Position = view.Position;
            shadow.Active	= true;
            shadow.Size 	= view.Size;
            shadow.SetAsFirstSibling();
            // Widens the card by HoverOffset; a 364-pixel card gets scale 380 / 364, about 1.044.
            view.Scale		= new Vector3((view.Size.x + HoverOffset) / shadow.Size.x, 1);
            
            view.Position += shift;
            shiftedPosition = view.Position;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (view.IsDestroyed() || shadow == null || !shadow.Active)
                return;
            // Moving from the card onto its own shadow keeps the hover.
            if(eventData != null && eventData.pointerEnter == shadow.gameObject)
                return;
            DisableShadow();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            DisableShadow();
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnSelected.Invoke(this);
        }

        private void DisableShadow()
        {
            if (shadow == null)
                return;
            // The shift is undone only if the position is still what OnPointerEnter left.
            if(view.Position == shiftedPosition)
                view.Position -= shift;
            view.Scale = Vector3.one;
            shadow.Active = false;
            shadow.Parent = view.transform;
        }


        class Shadow: UIView, IPointerExitHandler
        {
            public Action PointerExit;

            public void OnPointerExit(PointerEventData eventData)
            {
                PointerExit?.Invoke();
            }
        }
    }
}
