/*
 * Hides the cursor after ten seconds without mouse movement and shows it again on the next
 * movement. Each frame, Update compares the pointer with the stored position, stamps any movement
 * in UTC ticks, and writes Cursor.visible only when the cached flag disagrees. Without a mouse the
 * component destroys itself, and OnDestroy shows the cursor if a mouse exists.
 */
using System;
using UnityEngine;
using PeldaRia.UI.Controller;

namespace Sydenor.Utils
{
    public class MouseCursorScript : MonoBehaviourWithLog
    {
        private const float TimeoutSeconds = 10;
        /// <summary>
        /// These start out of range, so the first frame records movement and a timestamp.
        /// </summary>
        private float lastPositionX = float.MinValue;
        private float lastPositionY = float.MinValue;
        private bool mouseMoved = false;
        private bool cursorVisible = true;
        private long lastMouseMovement = long.MinValue;

        private void Update()
        {
            if (!Input.mousePresent)
            {
                Destroy(this);

                return;
            }

            var mousePosition = Input.mousePosition;

            mouseMoved = false;

            if (mousePosition.x != lastPositionX)
            {
                lastPositionX = mousePosition.x;
                mouseMoved = true;
            }

            if (mousePosition.y != lastPositionY)
            {
                lastPositionY = mousePosition.y;
                mouseMoved = true;
            }

            if (mouseMoved)
            {
                lastMouseMovement = DateTime.UtcNow.Ticks;

                if (cursorVisible)
                {
                    return;
                }

                Cursor.visible = cursorVisible = true;
                log.Info("Show cursor");

                return;
            }

            // Ten seconds is 100,000,000 ticks: after movement at tick T, the cursor is hidden
            // once now reaches T plus that amount.
            var maxTimeAfterIdle = lastMouseMovement + TimeSpan.FromSeconds(TimeoutSeconds).Ticks;
            var shouldBeCursorVisible = maxTimeAfterIdle > DateTime.UtcNow.Ticks;

            if (cursorVisible == shouldBeCursorVisible)
            {
                return;
            }

            log.Info("Hide cursor");
            Cursor.visible = cursorVisible = false;
        }

        private void OnDestroy()
        {
            if (Input.mousePresent)
            {
                Cursor.visible = true;
            }
        }
    }
}
