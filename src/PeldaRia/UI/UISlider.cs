/*
 * Draws a slider from a background bar, a fill inside it and a handle in a slide area, and links
 * it to a Unity Slider component that takes pointer input. The Value setter clamps, mirrors the
 * value into the component, marks layout and raises OnValueChanged. The component's change event
 * feeds back into that setter. LayoutChildren places every part from value and direction. Value
 * and Direction write to the component, so Initialize must have run before either is set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A value from 0 to 1 shown as a background bar BackgroundThickness thick, a fill from the
    /// start to the value and a Handle HandleSize across that moves within HandleSlideArea.
    /// Direction sets the axis and where 0 is. A Slider component on the view's GameObject takes
    /// the pointer: a press or drag sets Value from the pointer's place.
    /// </summary>
    public class UISlider : UIView
    {
        private float value;
        private Slider.Direction direction = Slider.Direction.LeftToRight;
        private Slider sliderComponent;

        public UIView Background { get; private set; }

        public UIView Fill { get; private set; }

        public UIRect HandleSlideArea { get; private set; }

        public UIView Handle { get; private set; }

        public UnityEvent<float> OnValueChanged { get; } = new UnityEvent<float>();

        public float Value
        {
            get => value;
            set
            {
                // Input is clamped, so 1.5 becomes 1 and -0.2 becomes 0. Setting the current value
                // again returns before anything is raised.
                var clamped = Mathf.Clamp01(value);
                if (clamped == this.value)
                {
                    return;
                }

                // The field is set before the component. The component's change event calls this
                // setter again, sees an equal value and returns, so OnValueChanged is raised once.
                this.value = clamped;
                sliderComponent.value = clamped;
                NeedsLayoutChildren = true;
                OnValueChanged.Invoke(clamped);
            }
        }

        public Slider.Direction Direction
        {
            get => direction;
            set
            {
                // Unlike Value, there is no equality check, so every set marks layout again.
                direction = value;
                sliderComponent.direction = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// LeftToRight and RightToLeft count as horizontal; the other two directions are vertical.
        /// </summary>
        public bool Horizontal => direction == Slider.Direction.LeftToRight || direction == Slider.Direction.RightToLeft;

        /// <summary>
        /// Extent along the slider's axis: the width when horizontal, else the height.
        /// </summary>
        public float Length
        {
            get => Horizontal ? Width : Height;
            set
            {
                if (Horizontal)
                {
                    Width = value;
                }
                else
                {
                    Height = value;
                }
            }
        }

        public float HandleSize { get; set; } = 20;

        public float BackgroundThickness { get; set; } = 4;

        protected override void Initialize()
        {
            base.Initialize();
            sliderComponent = AddComponent<Slider>();
            // Pointer changes reach Value, which clamps them and raises OnValueChanged.
            sliderComponent.onValueChanged.AddListener(sliderValue => Value = sliderValue);
            Background = Create<UIView>(transform, "Background");
            Fill = Create<UIView>(Background.transform, "Fill");
            HandleSlideArea = Create<UIRect>(transform, "HandleSlideArea");
            Handle = Create<UIView>(HandleSlideArea.transform, "Handle");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // True for RightToLeft and TopToBottom, which put 0 at the right or at the top instead
            // of the left or bottom.
            var reversed = direction == Slider.Direction.RightToLeft || direction == Slider.Direction.TopToBottom;
            if (Horizontal)
            {
                Background.Size = new Vector2(Width, BackgroundThickness);
                // Centres the bar across the axis: a height of 30 and a thickness of 4 put it at y
                // 13.
                Background.Position = new Vector2(0, (Height - BackgroundThickness) / 2);
                Fill.Size = new Vector2(Background.Width * value, BackgroundThickness);
                // Reversed, the fill sits at the far end: width 200 and value 0.25 give a fill 50
                // wide at x 150.
                Fill.Position = new Vector2(reversed ? Background.Width - Fill.Width : 0, 0);
                HandleSlideArea.Size = new Vector2(Width, Height);
                HandleSlideArea.Position = Vector2.zero;
                Handle.Size = new Vector2(HandleSize, HandleSize);
                // The handle's centre spans the whole area, so at 0 or 1 half the handle lies past
                // the end. A value of 0.25 on a width of 200 gives x 50, or 150 when reversed.
                var x = HandleSlideArea.Width * (reversed ? 1 - value : value);
                Handle.Center = new Vector2(x, HandleSlideArea.Height / 2);
            }
            else
            {
                Background.Size = new Vector2(BackgroundThickness, Height);
                Background.Position = new Vector2((Width - BackgroundThickness) / 2, 0);
                Fill.Size = new Vector2(BackgroundThickness, Background.Height * value);
                // Bottom to top grows upwards from the bottom edge.
                Fill.Position = new Vector2(0, reversed ? 0 : Background.Height - Fill.Height);
                HandleSlideArea.Size = new Vector2(Width, Height);
                HandleSlideArea.Position = Vector2.zero;
                Handle.Size = new Vector2(HandleSize, HandleSize);
                // y grows downwards, so the default direction puts 0 at the bottom. A value of
                // 0.25 on a height of 200 gives y 150, and TopToBottom gives 50.
                var y = HandleSlideArea.Height * (reversed ? value : 1 - value);
                Handle.Center = new Vector2(HandleSlideArea.Width / 2, y);
            }
        }
    }
}
