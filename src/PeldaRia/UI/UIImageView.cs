using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view with a background and an Image filling it inside Insets.
    /// </summary>
    public class UIImageView : UIView
    {
        private Insets insets;

        public UIImage Image { get; private set; }

        public Sprite Sprite
        {
            get => Image.Sprite;
            set => Image.Sprite = value;
        }

        public bool PreserveAspect
        {
            get => Image.PreserveAspect;
            set => Image.PreserveAspect = value;
        }

        public virtual Color Color
        {
            get => Image.Color;
            set => Image.Color = value;
        }

        /// <summary>
        /// When set, the image is drawn as a mask coloured with Color.
        /// </summary>
        public virtual bool Tinted
        {
            get => Image.Tinted;
            set => Image.Tinted = value;
        }

        public Insets Insets
        {
            get => insets;
            set
            {
                insets = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Image = Create<UIImage>(transform, "Image");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Image.Size = new Vector2(Mathf.Max(0, Width - insets.leftRight), Mathf.Max(0, Height - insets.topBottom));
            Image.Position = new Vector2(insets.left, insets.top);
        }
    }

    /// <summary>
    /// A view with a background and a RawImage filling it.
    /// </summary>
    public class UIRawImageView : UIView
    {
        public UIRawImage RawImage { get; private set; }

        public Texture Texture
        {
            get => RawImage.Texture;
            set
            {
                RawImage.Texture = value;
                NeedsLayoutChildren = true;
            }
        }

        public virtual Color Color
        {
            get => RawImage.Color;
            set => RawImage.Color = value;
        }

        /// <summary>
        /// When set, the texture is drawn as a mask coloured with Color.
        /// </summary>
        public virtual bool Tinted
        {
            get => RawImage.Tinted;
            set => RawImage.Tinted = value;
        }

        /// <summary>
        /// Sets the height and a width that keeps the texture's aspect ratio, for the view and its
        /// raw image.
        /// </summary>
        public void SetHeightPreserveAspect(float height)
        {
            RawImage.SetHeightPreserveAspect(height);
            Size = RawImage.Size;
        }

        /// <summary>
        /// Fits the view to its raw image's current size, at once or (animated) over 0.3 s.
        /// </summary>
        public void TrimSize(bool animated)
        {
            if (animated)
            {
                SetSizeAnimated(RawImage.Size, 0.3f);
            }
            else
            {
                Size = RawImage.Size;
            }
        }

        /// <summary>
        /// Scales the raw image, keeping the texture's aspect ratio, to the largest size within
        /// maxWidth x maxHeight (the whole box without a texture), then fits the view to it as
        /// TrimSize(animated) does.
        /// </summary>
        public void TrimSize(float maxWidth, float maxHeight, bool animated = false)
        {
            var native = RawImage.NativeSize;
            if (native.x > 0 && native.y > 0)
            {
                RawImage.Size = native * Mathf.Min(maxWidth / native.x, maxHeight / native.y);
            }
            else
            {
                RawImage.Size = new Vector2(maxWidth, maxHeight);
            }

            TrimSize(animated);
        }

        protected override void Initialize()
        {
            base.Initialize();
            RawImage = Create<UIRawImage>(transform, "RawImage");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            RawImage.Size = Size;
            RawImage.Position = Vector2.zero;
        }
    }
}
