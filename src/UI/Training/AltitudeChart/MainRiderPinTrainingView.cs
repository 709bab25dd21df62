/*
 * Training variant of the main rider pin that can be moved without a mouse. While its button is
 * selected, Submit toggles an edit mode that enlarges and half-fades the pin, and the Horizontal
 * axis then sends distance deltas through the controller's callback. Cancel, or the button losing
 * selection, leaves edit mode and restores size and color. Its tag also lets
 * MainRiderPositionDragger pick it up for mouse dragging.
 */
using System;
using Sydenor.Backend.Training;
using Sydenor.UI.Common;
using Sydenor.UI.Common.AltitudeChart;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinTrainingView : MainRiderPinView
    {
        private MainRiderPinController controller;

        private Color pinColor;

        public Color PinColor {
            private get => pinColor;
            // Stores the color and applies it; edit mode reads it back to restore the pin when
            // editing ends.
            set 
            {
                pinColor = value;

                SetColor(pinColor);
            } 
        }

        protected override void Initialize()
        {
            base.Initialize();

            controller = AddComponent<MainRiderPinController>();
            
            // The dragger only starts drags on raycast hits carrying this tag.
            tag = MainRiderPositionDragger.DragableTag;

            AddComponent<MouseOverPointer>();
        }

        private DateTime distanceEditModeChangeTimestamp = DateTime.MinValue;
        private bool distanceEditMode;
        private bool distanceEditModeBreak;

        protected override void Update()
        {
            base.Update();

            if (EventSystem.current.currentSelectedGameObject == Button.ButtonComponent.gameObject)
            {
                if (Input.GetButtonDown("Submit"))
                {
                    double seconds = DateTime.UtcNow.Subtract(distanceEditModeChangeTimestamp).TotalSeconds;

                    // A Submit within 0.2 s of the last toggle is ignored only when a frame
                    // without Submit came in between; the seconds >= 0 check skips the guard if
                    // the clock went backwards.
                    if (seconds < 0.2f && seconds >= 0 && distanceEditModeBreak)
                    {
                        return;
                    }

                    distanceEditModeChangeTimestamp = DateTime.UtcNow;

                    distanceEditModeBreak = false;
                    distanceEditMode = !distanceEditMode;

                    if (distanceEditMode)
                    {
                        Color color = PinColor;

                        // Grows the pin by 10% (42.9×49.5 instead of 39×45) to show edit mode;
                        // LayoutChildren resizes the button to match.
                        Size = new Vector2(width + 3.9f, height + 4.5f);

                        color.a = 0.5f;
                        SetColor(color);
                    }
                    else
                    {
                        Size = new Vector2(width, height);
                        SetColor(PinColor);
                    }
                }
                else
                {
                    distanceEditModeBreak = true;
                }

                if (Input.GetButtonDown("Cancel") && distanceEditMode)
                {
                    distanceEditMode = false;
                    Size = new Vector2(width, height);
                    SetColor(PinColor);
                }
                
                // Scales the axis by frame time; at full deflection and 60 fps the delta is about
                // 0.0042 per frame.
                float horizontal = Input.GetAxis("Horizontal") * Time.deltaTime * 0.25f;

                if (horizontal != 0f && distanceEditMode)
                {
                    controller.PerformDistanceChangeAction?.Invoke(horizontal);
                }
            }
            else if (distanceEditMode)
            {
                distanceEditMode = false;
                Size = new Vector2(width, height);
                SetColor(PinColor);
            }
        }
    }
}
