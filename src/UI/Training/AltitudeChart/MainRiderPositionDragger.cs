/*
 * Lets the mouse drag the main rider pin along the training altitude chart. A left press over a UI
 * object tagged Dragable starts a drag. Each frame of the drag, the pin follows the cursor
 * horizontally, its height comes from the chart's altitude at that distance, and the distance goes
 * to the controller's callback. Releasing the button ends the drag. Nothing happens without an
 * AltitudeChart or once the main rider is at the finish, and the chart's MainRiderDragging flag
 * tracks the drag state.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.AltitudeChart;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPositionDragger : MonoBehaviour
    {
        public const string DragableTag = "Dragable";

        private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();

        bool isDragging;
        RectTransform draggedPin;

        public TrainingAltitudeChartView AltitudeChart { get; set; }

        void Update()
        {
            if (AltitudeChart == null)
            {
                return;
            }

            if (AltitudeChart.MainRiderAtFinish)
            {
                return;
            }
            
            if (Input.GetMouseButtonDown(0))
            {
                Transform pinTransform = GetObjectUnderMouse();
                if (pinTransform != null)
                {
                    // When nothing tagged is hit, draggedPin keeps its previous value; it is
                    // cleared only on release.
                    draggedPin = pinTransform.GetComponent<RectTransform>();
                }

                isDragging = draggedPin != null;

                AltitudeChart.MainRiderDragging = isDragging;
            }

            if (isDragging)
            {
                // Clamps the cursor to the screen so the distance cannot run past either end of
                // the chart.
                float x = Input.mousePosition.x;
                if (x < 0)
                {
                    x = 0;
                }
                if (x > Screen.width)
                {
                    x = Screen.width;
                }

                // Converts screen x to chart-local x; with a 1920 px screen and a 960 px chart, a
                // cursor at 960 maps to 480.
                var distance = AltitudeChart.PositionToDistance(x * AltitudeChart.Width / Screen.width);

                float normalizedAltitudeFast = AltitudeChart.NormalizedAltitudeFast(distance);

                // Places the pin's height from the fast normalized altitude, shifted by the chart
                // height and the pin's own height.
                double y = AltitudeChart.Height * normalizedAltitudeFast - AltitudeChart.Height + draggedPin.sizeDelta.y;
                // Subtracting half the pin width centers it on the cursor.
                draggedPin.localPosition = new Vector3(x * AltitudeChart.Width / Screen.width - draggedPin.sizeDelta.x / 2, (float)y, 0);

                var controller = AltitudeChart.Controller as TrainingAltitudeChartController;
                if (controller != null) controller.MainRiderPositionChangedAction?.Invoke(distance);
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (draggedPin != null)
                {
                    isDragging = false;

                    AltitudeChart.MainRiderDragging = false;

                    draggedPin = null;
                }
            }
        }

        private Transform GetObjectUnderMouse()
        {
            PointerEventData pointereventData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };
            // RaycastAll clears the reused list before filling it, so earlier results do not carry
            // over.
            EventSystem.current.RaycastAll(pointereventData, raycastResults);

            if (raycastResults.Count <= 0)
            {
                return null;
            }
            
            // RaycastResult is a struct, so with no tagged hit FirstOrDefault returns a default
            // value whose gameObject is null; the null check handles that case.
            var result = raycastResults.FirstOrDefault(rr => rr.gameObject.CompareTag(DragableTag)).gameObject;
            return result == null ? null : result.transform;
        }
    }
}
