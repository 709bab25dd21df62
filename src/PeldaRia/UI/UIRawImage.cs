using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect showing a texture through a RawImage component.
    /// </summary>
    public class UIRawImage : UIRect
    {
        private RawImage rawImageComponent;

        public RawImage RawImageComponent
        {
            get
            {
                if (rawImageComponent == null)
                {
                    rawImageComponent = GetComponent<RawImage>() ?? gameObject.AddComponent<RawImage>();
                }

                return rawImageComponent;
            }
        }

        public Texture Texture
        {
            get => RawImageComponent.texture;
            set => RawImageComponent.texture = value;
        }

        public Rect UvRect
        {
            get => RawImageComponent.uvRect;
            set => RawImageComponent.uvRect = value;
        }

        public Color Color
        {
            get => RawImageComponent.color;
            set => RawImageComponent.color = value;
        }

        /// <summary>
        /// When set, the texture is drawn as a mask coloured with Color.
        /// </summary>
        public bool Tinted { get; set; }

        /// <summary>
        /// Pixel size of the texture, zero without one.
        /// </summary>
        public Vector2 NativeSize => Texture == null ? Vector2.zero : new Vector2(Texture.width, Texture.height);

        /// <summary>
        /// Sets the height and a width that keeps the texture's aspect ratio.
        /// </summary>
        public void SetHeightPreserveAspect(float height)
        {
            var native = NativeSize;
            Size = new Vector2(native.y > 0 ? height * native.x / native.y : Width, height);
        }

        /// <summary>
        /// Keeps the width and sets the height from the texture's aspect ratio.
        /// </summary>
        public void SetNativeAspect()
        {
            var native = NativeSize;
            if (native.x > 0)
            {
                Height = Width * native.y / native.x;
            }
        }

        /// <summary>
        /// Scales the view, keeping the texture's aspect ratio, to the smallest size that covers
        /// targetWidth x targetHeight.
        /// </summary>
        public void SetImageSizeToFill(float targetWidth, float targetHeight)
        {
            var native = NativeSize;
            if (native.x <= 0 || native.y <= 0)
            {
                Size = new Vector2(targetWidth, targetHeight);
                return;
            }

            var scale = Mathf.Max(targetWidth / native.x, targetHeight / native.y);
            Size = native * scale;
        }
    }
}
