// Stand-in for UnityEngine.UI.Image, RawImage, Text, Mask and RectMask2D (Unity UI): sprites, textures and text drawn in a rect, and masks.
namespace UnityEngine.UI
{
    /// <summary>Shows a sprite; its native and preferred size is the sprite's size in pixels.</summary>
    public class Image : MaskableGraphic, ILayoutElement
    {
        /// <summary>How the sprite fills the rect.</summary>
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        /// <summary>How a filled image grows with fillAmount.</summary>
        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        /// <summary>Start side of a 360-degree radial fill.</summary>
        public enum Origin360
        {
            Bottom,
            Right,
            Top,
            Left
        }

        private Sprite imageSprite;
        private float imageFillAmount = 1f;

        public Sprite sprite
        {
            get => imageSprite;
            set
            {
                if (imageSprite != value)
                {
                    imageSprite = value;
                    SetAllDirty();
                }
            }
        }

        public Type type { get; set; } = Type.Simple;

        public bool preserveAspect { get; set; }

        /// <summary>Draw a simple image with the sprite's own mesh rather than a quad.</summary>
        public bool useSpriteMesh { get; set; }

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        /// <summary>Between 0 and 1.</summary>
        public float fillAmount
        {
            get => imageFillAmount;
            set
            {
                imageFillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        public bool fillClockwise { get; set; } = true;

        /// <summary>An Origin360 value for radial fills.</summary>
        public int fillOrigin { get; set; }

        public override Texture mainTexture => imageSprite != null ? imageSprite.texture : null;

        /// <summary>Sizes the rect to the sprite's size in pixels.</summary>
        public override void SetNativeSize()
        {
            var s = imageSprite;
            if (s == null || rectTransform == null)
            {
                return;
            }

            rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        public virtual float preferredWidth => imageSprite != null ? imageSprite.rect.width : 0;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight => imageSprite != null ? imageSprite.rect.height : 0;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;
    }

    /// <summary>Shows a texture, or the part of it that uvRect selects.</summary>
    public class RawImage : MaskableGraphic
    {
        private Texture rawTexture;

        public Texture texture
        {
            get => rawTexture;
            set
            {
                if (rawTexture != value)
                {
                    rawTexture = value;
                    SetAllDirty();
                }
            }
        }

        /// <summary>The part of the texture shown, in 0..1 texture coordinates.</summary>
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture => rawTexture;

        /// <summary>Sizes the rect to the shown part of the texture in pixels.</summary>
        public override void SetNativeSize()
        {
            if (rawTexture == null || rectTransform == null)
            {
                return;
            }

            rectTransform.sizeDelta = new Vector2(rawTexture.width * uvRect.width, rawTexture.height * uvRect.height);
        }
    }

    /// <summary>Legacy UI text: the text and how it is drawn.</summary>
    public class Text : MaskableGraphic
    {
        private string textValue = string.Empty;

        public virtual string text
        {
            get => textValue;
            set
            {
                textValue = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        public int fontSize { get; set; } = 14;

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
    }

    /// <summary>Clips the children to the shape of its graphic.</summary>
    public class Mask : EventSystems.UIBehaviour
    {
    }

    /// <summary>Clips the children to its rect.</summary>
    public class RectMask2D : EventSystems.UIBehaviour
    {
    }
}
