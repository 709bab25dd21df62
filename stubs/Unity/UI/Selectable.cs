// Stand-in for UnityEngine.UI.Selectable, ColorBlock and Navigation (Unity UI): the base of the interactive controls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The colours of a control in each of its states.</summary>
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    /// <summary>How keyboard or controller navigation leaves a control.</summary>
    public struct Navigation
    {
        [System.Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }

        public Selectable selectOnUp { get; set; }

        public Selectable selectOnDown { get; set; }

        public Selectable selectOnLeft { get; set; }

        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>
    /// An interactive control: whether it takes input, its state colours and navigation, and the
    /// pointer and selection events it receives (a left press selects it).
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>How a control shows its state.</summary>
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        private bool isInteractable = true;

        public bool interactable
        {
            get => isInteractable;
            // Unlike Unity, the stub does not refresh the control's state transition after the
            // change.
            set
            {
                isInteractable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        public Transition transition { get; set; } = Transition.ColorTint;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        /// <summary>The graphic whose colour shows the state.</summary>
        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        /// <summary>True when the control takes input.</summary>
        public virtual bool IsInteractable()
        {
            // Unity also returns false when a parent CanvasGroup blocks interaction; this stub
            // does not.
            return isInteractable;
        }

        /// <summary>Makes this control the event system's selected object.</summary>
        public virtual void Select()
        {
            var eventSystem = EventSystem.current;
            // Unity also returns early while the event system is already changing the selection;
            // this stub does not.
            if (eventSystem == null)
            {
                return;
            }

            eventSystem.SetSelectedGameObject(gameObject);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up:
                    next = navigation.selectOnUp;
                    break;
                case MoveDirection.Down:
                    next = navigation.selectOnDown;
                    break;
                case MoveDirection.Left:
                    next = navigation.selectOnLeft;
                    break;
                case MoveDirection.Right:
                    next = navigation.selectOnRight;
                    break;
            }

            // Only Explicit mode moves here; Unity also searches for a nearest selectable in the
            // other modes, which in this stub find nothing.
            if (navigation.mode == Navigation.Mode.Explicit && next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        /// <summary>
        /// Empty here, as are the handlers below; Unity's track pointer and selection state and
        /// refresh the transition.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }
}
