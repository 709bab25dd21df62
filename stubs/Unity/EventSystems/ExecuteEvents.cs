// Stand-in for UnityEngine.EventSystems.ExecuteEvents (Unity UI): delivers an event to the handler components of a GameObject.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Sends events to the components of a GameObject that implement the handler interface.</summary>
    public static class ExecuteEvents
    {
        /// <summary>Calls one handler with the event data.</summary>
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (h, e) => h.OnPointerClick((PointerEventData)e);

        public static EventFunction<ISelectHandler> selectHandler { get; } =
            (h, e) => h.OnSelect(e);

        public static EventFunction<IDeselectHandler> deselectHandler { get; } =
            (h, e) => h.OnDeselect(e);

        public static EventFunction<IMoveHandler> moveHandler { get; } =
            (h, e) => h.OnMove((AxisEventData)e);

        public static EventFunction<ISubmitHandler> submitHandler { get; } =
            (h, e) => h.OnSubmit(e);

        public static EventFunction<ICancelHandler> cancelHandler { get; } =
            (h, e) => h.OnCancel(e);

        /// <summary>
        /// Calls the function on every enabled component of the object that implements T; true if
        /// there was at least one.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = GetHandlers<T>(target);
            foreach (var handler in handlers)
            {
                functor(handler, eventData);
            }

            return handlers.Count > 0;
        }

        private static List<T> GetHandlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var handlers = new List<T>();
            if (target == null || !target.activeInHierarchy)
            {
                return handlers;
            }

            foreach (var component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }

            return handlers;
        }
    }
}
