// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current selection and raycasts against the UI.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the selected object, telling the old and new one through their deselect and select
    /// handlers, and finds the UI graphics under a screen point.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        private bool selecting;

        /// <summary>The most recently enabled event system, or null when none is enabled.</summary>
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[systems.Count - 1] : null;
            set
            {
                if (value == null)
                {
                    return;
                }

                systems.Remove(value);
                systems.Add(value);
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// Does the standalone input module's work each frame: the arrow keys' axes send Move to the
        /// selected object (a key is down for one frame, so one press is one Move), then Submit and
        /// Cancel go to it.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }

            var x = Input.GetAxis("Horizontal");
            var y = Input.GetAxis("Vertical");
            if (x != 0f || y != 0f)
            {
                var direction = Mathf.Abs(x) > Mathf.Abs(y) ? (x > 0f ? MoveDirection.Right : MoveDirection.Left) : (y > 0f ? MoveDirection.Up : MoveDirection.Down);
                ExecuteEvents.Execute(currentSelectedGameObject, new AxisEventData(this) { moveDir = direction }, ExecuteEvents.moveHandler);
            }

            if (Input.GetButtonDown("Submit"))
            {
                ExecuteEvents.Execute(currentSelectedGameObject, new BaseEventData(this), ExecuteEvents.submitHandler);
            }

            if (Input.GetButtonDown("Cancel"))
            {
                ExecuteEvents.Execute(currentSelectedGameObject, new BaseEventData(this), ExecuteEvents.cancelHandler);
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>Deselects the old object and selects the new one, unless this is a nested call.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting || selected == currentSelectedGameObject)
            {
                return;
            }

            selecting = true;
            try
            {
                ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.deselectHandler);
                currentSelectedGameObject = selected;
                ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                selecting = false;
            }
        }

        /// <summary>
        /// Fills the list with the raycast-target graphics whose rectangle holds the pointer
        /// position, topmost first: by the sorting order of the canvas each is drawn in, then by draw
        /// order. A graphic under a disabled canvas is not drawn, so not hit, nor is one where an
        /// active RectMask2D clips the position away.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<Graphic>();
            foreach (var graphic in Graphic.ActiveGraphics)
            {
                if (graphic.raycastTarget && graphic.IsActive()
                    && System.Array.TrueForAll(graphic.GetComponentsInParent<Canvas>(), c => c.enabled)
                    && !Clipped(graphic, eventData.position)
                    && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, null))
                {
                    hits.Add(graphic);
                }
            }

            // Within one sorting order, later in the hierarchy is drawn later, so on top.
            hits.Sort((a, b) => SortingOrder(a) != SortingOrder(b) ? SortingOrder(b).CompareTo(SortingOrder(a)) : Graphic.CompareDrawOrder(b, a));
            foreach (var hit in hits)
            {
                raycastResults.Add(new RaycastResult { gameObject = hit.gameObject });
            }
        }

        /// <summary>
        /// True when an active RectMask2D on the graphic or above it leaves the position out; the
        /// masks above a canvas that overrides sorting do not reach into it.
        /// </summary>
        private static bool Clipped(Graphic graphic, Vector2 position)
        {
            for (var t = graphic.transform; t != null; t = t.parent)
            {
                var mask = t.GetComponent<RectMask2D>();
                if (mask != null && mask.isActiveAndEnabled && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, position, null))
                {
                    return true;
                }

                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && canvas.overrideSorting)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// The sorting order a graphic is drawn by: that of its nearest canvas that overrides sorting,
        /// else that of its root canvas.
        /// </summary>
        private static int SortingOrder(Graphic graphic)
        {
            var canvases = graphic.GetComponentsInParent<Canvas>();
            var sorting = System.Array.Find(canvases, c => c.overrideSorting) ?? (canvases.Length > 0 ? canvases[canvases.Length - 1] : null);
            return sorting != null ? sorting.sortingOrder : 0;
        }
    }
}
