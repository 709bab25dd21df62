/*
 * Draws an on/off switch as a rounded track with a white handle, driven by a Unity Toggle. Each
 * value change moves the handle to the right end with a green track when on, or to the left end
 * with an orange track when off. Setting IsOn applies the change instantly, while SetOnAnimated
 * and the optional arrow keys animate it.
 */
using JetBrains.Annotations;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    
    public class UISwitch : UIView
    {
        private const float DefaultWidth = 60;
        private const float DefaultHeight = 30;
        private const float HandleInset = 2;

        public bool ArrowControls = false;
        /// <summary>
        /// Read by the value-change listener, which then resets it to true. IsOn clears it just
        /// before writing the toggle, so that one change snaps instead of animating.
        /// </summary>
        bool animate = true;
        float animationDuration = 0.05f;

        public UIView Handle { get; private set; }
        public Toggle ToggleComponent { get; private set; }

        public bool IsOn
        {
            get => ToggleComponent.isOn;
            set
            {
                animate = false;
                ToggleComponent.isOn = value;
            }
        }

        public void SetOnAnimated(bool on)
        {
            animate = true;
            ToggleComponent.isOn = on;
        }

        public Toggle.ToggleEvent OnValueChanged
        {
            get => ToggleComponent.onValueChanged;
            set => ToggleComponent.onValueChanged = value;
        }


        protected override void Initialize()
        {
            base.Initialize();

            Handle = UIRect.Create<UIView>(transform, "Handle");
            Handle.BackgroundColor = Colors.White;
            Handle.RaycastTarget = false;

            ToggleComponent = AddComponent<Toggle>();
            ToggleComponent.onValueChanged.AddListener(value => {
                UpdateHandle(animate);
                animate = true;
            });

            Size = new Vector2(DefaultWidth, DefaultHeight);
            // The handle is the track height minus the inset on both sides: 30 - 2*2 = 26, square.
            Handle.Size = Vector2.one * (DefaultHeight - HandleInset * 2);
            SetCornerRadius(float.MaxValue);
            Handle.SetCornerRadius(float.MaxValue);
            UpdateHandle(false);
        }

        protected void UpdateHandle(bool animated)
        {
            // When on, at the default size, x = 60 - 26 - 2 = 32. This leaves the same 2-unit gap
            // on the right as the off position leaves on the left; using the current Width keeps
            // this true after resizing.
            var handlePosition = new Vector2(IsOn ? Width - Handle.Width - HandleInset : HandleInset, HandleInset);
            var color = IsOn ? Colors.Green : Colors.Orange;

            if (animated)
            {
                Handle.SetPositionAnimated(handlePosition, animationDuration);
                SetBackgroundColorAnimated(color, animationDuration);
            }
            else
            {
                Handle.Position = handlePosition;
                BackgroundColor = color;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (ArrowControls)
            {
                // Arrow keys act only while this switch is the EventSystem's selected object. Left
                // turns it off and Right turns it on, both animated.
                if (EventSystem.current?.currentSelectedGameObject == gameObject)
                {
                    if (Input.GetKeyDown(KeyCode.LeftArrow))
                    {
                        SetOnAnimated(false);
                    }
                    else if (Input.GetKeyDown(KeyCode.RightArrow))
                    {
                        SetOnAnimated(true);
                    }
                }
            }
        }

    }
}
