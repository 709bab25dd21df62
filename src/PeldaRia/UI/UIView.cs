using PeldaRia.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect with a background: colour, corner radii (top-left, top-right, bottom-right,
    /// bottom-left), border width and colour. The background is an Image on the view's
    /// GameObject, transparent until a colour is set.
    /// </summary>
    public class UIView : UIRect
    {
        private Image imageComponent;
        private Vector4 cornerRadius;
        private ValueAnimation<Color> backgroundColorAnimation;

        public Image ImageComponent
        {
            get
            {
                if (imageComponent == null)
                {
                    imageComponent = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
                    imageComponent.color = Color.clear;
                }

                return imageComponent;
            }
        }

        public Color BackgroundColor
        {
            get => ImageComponent.color;
            set
            {
                backgroundColorAnimation = null;
                ImageComponent.color = value;
            }
        }

        public Sprite BackgroundSprite
        {
            get => ImageComponent.sprite;
            set => ImageComponent.sprite = value;
        }

        /// <summary>
        /// Radii of the top-left, top-right, bottom-right and bottom-left corners.
        /// </summary>
        public Vector4 CornerRadius
        {
            get => cornerRadius;
            set => cornerRadius = value;
        }

        public float BorderWidth { get; set; }

        public Color BorderColor { get; set; }

        public bool RaycastTarget
        {
            get => ImageComponent.raycastTarget;
            set => ImageComponent.raycastTarget = value;
        }

        /// <summary>
        /// Creates the background with the view, so that the view takes the pointer over its rect
        /// until RaycastTarget is turned off.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            _ = ImageComponent;
        }

        /// <summary>
        /// Sets the same radius on all four corners; a radius above half the shorter side gives
        /// round ends.
        /// </summary>
        public virtual void SetCornerRadius(float radius)
        {
            CornerRadius = new Vector4(radius, radius, radius, radius);
        }

        public void SetBackgroundColorAnimated(Color color, float duration)
        {
            backgroundColorAnimation = new ColorAnimation(BackgroundColor, color, duration);
        }

        protected override void LateUpdate()
        {
            if (backgroundColorAnimation != null)
            {
                ImageComponent.color = (Color)backgroundColorAnimation.GetValue();
                if (backgroundColorAnimation.IsFinished)
                {
                    backgroundColorAnimation = null;
                }
            }

            base.LateUpdate();
        }

        /// <summary>
        /// Colour moving linearly between two colours.
        /// </summary>
        private class ColorAnimation : ValueAnimation<Color>
        {
            public ColorAnimation(Color from, Color to, float duration)
                : base(from, to, duration, null)
            {
            }

            protected override Color Interpolate(Color from, Color to, float t)
            {
                return Color.Lerp(from, to, t);
            }
        }
    }
}
