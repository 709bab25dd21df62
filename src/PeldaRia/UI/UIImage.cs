using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect showing a sprite through an Image component.
    /// </summary>
    public class UIImage : UIRect
    {
        private Image imageComponent;

        public Image ImageComponent
        {
            get
            {
                if (imageComponent == null)
                {
                    imageComponent = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
                }

                return imageComponent;
            }
        }

        public Sprite Sprite
        {
            get => ImageComponent.sprite;
            set => ImageComponent.sprite = value;
        }

        public Color Color
        {
            get => ImageComponent.color;
            set => ImageComponent.color = value;
        }

        /// <summary>
        /// Pixel size of the sprite, zero without one.
        /// </summary>
        public Vector2 NativeSize => Sprite == null ? Vector2.zero : Sprite.rect.size;

        public bool PreserveAspect
        {
            get => ImageComponent.preserveAspect;
            set => ImageComponent.preserveAspect = value;
        }

        public Image.Type ImageType
        {
            get => ImageComponent.type;
            set => ImageComponent.type = value;
        }

        public float FillAmount
        {
            get => ImageComponent.fillAmount;
            set => ImageComponent.fillAmount = value;
        }

        public Image.FillMethod FillMethod
        {
            get => ImageComponent.fillMethod;
            set => ImageComponent.fillMethod = value;
        }

        public int FillOrigin
        {
            get => ImageComponent.fillOrigin;
            set => ImageComponent.fillOrigin = value;
        }

        public bool FillClockwise
        {
            get => ImageComponent.fillClockwise;
            set => ImageComponent.fillClockwise = value;
        }

        public bool RaycastTarget
        {
            get => ImageComponent.raycastTarget;
            set => ImageComponent.raycastTarget = value;
        }

        /// <summary>
        /// When set, the sprite is drawn as a mask coloured with Color rather than in its own
        /// colours.
        /// </summary>
        public bool Tinted { get; set; }

        public void SetNativeSize()
        {
            Size = NativeSize;
        }

        /// <summary>
        /// Sizes the view to its sprite.
        /// </summary>
        public void TrimSize()
        {
            SetNativeSize();
        }
    }
}
