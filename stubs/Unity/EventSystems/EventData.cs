// Stand-in for the event data of UnityEngine.EventSystems (Unity UI): what an input event carries to its handlers.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>A direction of keyboard or controller navigation.</summary>
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    /// <summary>Event data that a handler can mark as used.</summary>
    public abstract class AbstractEventData
    {
        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }
    }

    /// <summary>Event data of the event system that sends it.</summary>
    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }

        public GameObject selectedObject
        {
            get => eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            set => eventSystem?.SetSelectedGameObject(value, this);
        }
    }

    /// <summary>A navigation event.</summary>
    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public MoveDirection moveDir { get; set; }
    }

    /// <summary>A pointer (mouse or touch) event: where, which button, what it hit.</summary>
    public class PointerEventData : BaseEventData
    {
        /// <summary>A mouse button.</summary>
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        /// <summary>Screen position in pixels.</summary>
        public Vector2 position { get; set; }

        /// <summary>Movement since the last event, in pixels.</summary>
        public Vector2 delta { get; set; }

        public Vector2 scrollDelta { get; set; }

        /// <summary>The object the pointer is over.</summary>
        public GameObject pointerEnter { get; set; }
    }

    /// <summary>One object hit by a raycast from a screen point.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
